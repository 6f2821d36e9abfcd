/*
 * Maps one row to an EntityDate from the value in column 0 and the nullable date-time in column 1.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class EntityDateRowMapper : IRowMapper<EntityDate>
    {
        public EntityDate Map(SQLiteDataReader record)
        {
            return new EntityDate(record.GetValue(0), record.GetNullableDateTime(1));
        }
    }
}
