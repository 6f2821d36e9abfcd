/*
 * Maps one row to a User with id, names, access level, enabled flag and email.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class UserRowMapper : IRowMapper<User>
    {
        public User Map(SQLiteDataReader record)
        {
            // AccessLevel is kept as a plain int read from column 3, not converted to an enum.
            return new User()
            {
                Id = record.GetValue(0),
                FirstName = record.GetNullableString(1),
                LastName = record.GetNullableString(2),
                AccessLevel = record.GetInt32(3),
                IsEnabled = record.GetBoolean(4),
                Email = record.GetNullableString(5),
            };
        }
    }
}
