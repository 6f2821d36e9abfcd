/*
 * Writes ProductGroup rows to the database through extension methods on ProductGroup. Both Insert
 * overloads share one parameter builder and the INSERT ... OUTPUT INSERTED.[Id] statement, which
 * returns the new key so it can be stored on the group. One overload runs on the caller's
 * connector and transaction; the other opens and disposes its own Connector. Update builds its own
 * parameter list because its statement sets no Rank column, so an update leaves a group's stored
 * rank as it was.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data.SqlClient;

namespace Brinevex.Networking.Data
{
    internal static class ProductGroupHelper
    {
        /// <summary>
        /// OUTPUT INSERTED.[Id] makes the insert return the generated key as a single value, which
        /// SelectValue&lt;int&gt; reads back.
        /// </summary>
        private static readonly string INSERT_GROUP = "INSERT INTO ProductGroup (Name, ParentGroupId, Color, [Image], Rank) OUTPUT INSERTED.[Id] VALUES (@Name, @ParentGroupId, @Color, @Image, @Rank)";
        private static readonly string UPDATE_GROUP = "UPDATE ProductGroup SET Name=@Name, ParentGroupId=@ParentGroupId, Color=@Color, [Image]=@Image WHERE id=@Id";

        private static QueryParameter[] GetGroupParams(ProductGroup group)
        {
            // A group with no parent group passes a null ParentGroupId. The parameter names must
            // match the @ names in INSERT_GROUP.
            return new[] { new QueryParameter("Name", group.Name), new QueryParameter("ParentGroupId", group.Group?.Id),
            new QueryParameter("Color", group.Color), new ImageQueryParameter("Image", group.Image), new QueryParameter("Rank", group.Rank) };
        }

        internal static bool Insert(this ProductGroup group, Connector connector, SqlTransaction transaction)
        {
            var result = connector.SelectValue<int>(INSERT_GROUP, GetGroupParams(group), transaction: transaction);

            // Id is only overwritten when the returned key is positive, so a zero result leaves
            // the group's earlier Id in place and the method reports false.
            if (result > 0)
            {
                group.Id = result;
            }

            return result > 0;
        }

        internal static bool Insert(this ProductGroup group)
        {
            // The Connector is disposed when the using block ends, after the key has been read.
            using (var connector = new Connector())
            {
                var result = connector.SelectValue<int>(INSERT_GROUP, GetGroupParams(group));

                if (result > 0)
                {
                    group.Id = result;
                }
                return result > 0;
            }
        }
        internal static void Update(this ProductGroup group, Connector connector, SqlTransaction transaction)
        {
            // Id only selects the row; every other listed column is overwritten with the group's
            // current values.
            connector.Execute(UPDATE_GROUP, new QueryParameter[] { new QueryParameter("Id", group.Id),
                                                      new QueryParameter("Name", group.Name),
                                                      new QueryParameter("ParentGroupId", group.Group?.Id),
                                                      new QueryParameter("Color", group.Color),
                                                      new ImageQueryParameter("Image", group.Image) }, transaction: transaction);
        }
    }
}
