using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data.SqlClient;

namespace Brinevex.Networking.Data
{
    public class ApplicationPropertyRepository : EntityRepository<ApplicationProperty>
    {
        private static readonly string UPDATE = "UPDATE ApplicationProperty SET [Value]=@Value WHERE Name=@Name";

        private static readonly string SELECT_PROPERTY = "SELECT Name, Value FROM ApplicationProperty WHERE Name=@Name";

        /// <summary>
        /// Inserts given <see cref="ApplicationProperty"/> instance to data source.
        /// Overrides base method, performs update method first, and if fails inserts it to the database.
        /// </summary>
        /// <param name="property">Application property instance to insert.</param>
        public override bool Insert(ApplicationProperty property)
        {
            QueryParameter[] values = new[] {
                new QueryParameter("Name", property.Name),
                new QueryParameter("Value", property.Value)
            };

            // Upsert by Name. The UPDATE runs first, and the insert happens only when no row with
            // this Name exists. This keeps repeated saves from creating duplicate Name rows.
            if (Execute(UPDATE, values) == 0)
            {
                base.Insert(property);
            }

            // Returns true on both paths, because the result of base.Insert is not checked.
            return true;
        }

        /// <summary>
        /// Get an instance of the entity with the given id.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <returns>Application property instance or null, if not found.</returns>
        public override ApplicationProperty GetById(object name)
        {
            // Name acts as the lookup key, so the argument is a property name, not a numeric id.
            return GetEntity(SELECT_PROPERTY, QueryParameter.Single("Name", name)); 
        }
    }
}
