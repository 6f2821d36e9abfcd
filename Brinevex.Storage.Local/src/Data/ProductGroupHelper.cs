/*
 * Extension methods that write a ProductGroup through a connector and connection chosen by the
 * caller, so the writes can join the caller's transaction. When a group has no parent Group, the
 * parameter is null and ParentGroupId is stored as NULL.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
	/// <summary>
	/// Helper methods for product groups manipulation.
	/// </summary>
    internal static class ProductGroupHelper
	{
        private static readonly string INSERT_GROUP = "INSERT INTO ProductGroup (Name, ParentGroupId, Color, Image, Rank) VALUES (:Name, :ParentGroupId, :Color, :Image, :Rank)";

        /// <summary>
        /// Rank is not in the SET list, so an update keeps the stored rank and only Insert writes
        /// it.
        /// </summary>
        private static readonly string UPDATE_GROUP = "UPDATE ProductGroup SET Name=:Name, ParentGroupId=:ParentGroupId, Color=:Color, Image=:Image WHERE id=:Id";

        /// <summary>
        /// Inserts a new group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="connector">The query executor.</param>
        /// <param name="connection">The transaction connection. Optional.</param>
        internal static bool Insert(this ProductGroup group, Connector connector, SQLiteConnection connection)
		{
            long lastInsertRowId = 0;

            var result = connector.Execute(INSERT_GROUP, new[] {
                new SQLiteQueryParameter("Name", group.Name), 
                new SQLiteQueryParameter("ParentGroupId", group.Group?.Id), 
                new SQLiteQueryParameter("Color", group.Color),
                new SQLiteQueryParameter("Image", group.Image),
				new SQLiteQueryParameter("Rank", group.Rank) },
				connection,
                out lastInsertRowId);

            // The key is taken only when it is positive; otherwise group.Id keeps its previous
            // value.
            if(lastInsertRowId > 0)
            {
                group.Id = lastInsertRowId;
            }

            // Success is judged from Execute's return value being positive, not from the new key.
            return result > 0;
        }

		/// <summary>
		/// Updates the group.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="connector">The connector.</param>
		/// <param name="connection">The connection.</param>
		internal static void Update(this ProductGroup group, Connector connector, SQLiteConnection connection)
        {
            connector.Execute(UPDATE_GROUP, new[] {
                new SQLiteQueryParameter("Id", group.Id), 
                new SQLiteQueryParameter("Name", group.Name), 
                new SQLiteQueryParameter("ParentGroupId", group.Group?.Id),
                new SQLiteQueryParameter("Color", group.Color),
                new SQLiteQueryParameter("Image", group.Image) },
                connection);
        }
    }
}
