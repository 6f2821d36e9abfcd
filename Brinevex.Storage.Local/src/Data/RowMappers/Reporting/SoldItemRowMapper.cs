/*
 * Maps a sold-item report row to a SoldItem holding a name, a quantity and an optional group that
 * carries only its name.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers.Reporting
{
    public class SoldItemRowMapper : IRowMapper<SoldItem>
    {
        public SoldItem Map(SQLiteDataReader record)
        {
            // A DB null in column 1 leaves Group null. When a group is present, it is built with a
            // name only and no id.
            return new SoldItem()
            {
                Name = record.GetString(0),
                Group = record.IsDBNull(1) ? null : new ProductGroup()
                {
                    Name = record.GetString(1),
                },
                Quantity = record.GetDecimal(2)
            };
        }
    }
}
