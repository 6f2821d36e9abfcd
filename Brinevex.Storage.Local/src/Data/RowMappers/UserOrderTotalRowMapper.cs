/*
 * Maps a per-user total row into an OrderTotal through its two-argument constructor.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class UserOrderTotalRowMapper : IRowMapper<OrderTotal>
    {
        public OrderTotal Map(SQLiteDataReader record)
        {
            // Column order: 0 user id, 1 first name, 2 last name, 3 total.
            return new OrderTotal(new User()
            {
                Id = record.GetValue(0),
                FirstName = record.GetNullableString(1),
                LastName = record.GetNullableString(2),
            },
            record.GetDecimal(3));
        }
    }
}
