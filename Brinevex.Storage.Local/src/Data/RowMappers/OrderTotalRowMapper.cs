/*
 * Builds an OrderTotal from one SQLite row by fixed column position: order number, total, the user
 * it belongs to and, when present, a customer.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class OrderTotalRowMapper : IRowMapper<OrderTotal>
    {
        public OrderTotal Map(SQLiteDataReader record)
        {
            // Column 5 decides whether a customer exists: a DB null there leaves Customer null,
            // while a User object is built for every row. Columns 0 to 6 must stay in this order
            // in the query.
            return new Pos.Core.Models.OrderTotal()
            {
                OrderNumber = record.GetString(0),
                Total = record.GetDecimal(1),
                User = new User()
                {
                    Id = record.GetValue(2),
                    FirstName = record.GetNullableString(3),
                    LastName = record.GetNullableString(4),
                },
                Customer = record.IsDBNull(5) ? null : new Customer()
                {
                    Id = record.GetValue(5),
                    Name = record.GetNullableString(6)
                }
            };

        }
    }
}
