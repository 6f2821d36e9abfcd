/*
 * Maps one row to a VoidReason; the class is internal to this assembly.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    internal class VoidReasonRowMapper : IRowMapper<VoidReason>
    {
        public VoidReason Map(SQLiteDataReader record)
        {
            // Columns are read in this order: 0 id, 1 name, 2 rank, 3 creation date.
            return new VoidReason()
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Rank = record.GetInt32(2),
                DateCreated = record.GetDateTime(3)
            };
        }
    }
}
