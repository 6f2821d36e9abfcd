/*
 * Maps one row to a Payment with amount and date, nesting a PaymentType that carries only the id,
 * name and two flags from columns 1, 2, 3 and 6.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class PaymentRowMapper : IRowMapper<Payment>
    {
        public Payment Map(SQLiteDataReader record)
        {
            return new Payment
            {
                Id = record.GetValue(0),
                PaymentType = new PaymentType
                {
                    Id = record.GetValue(1),
                    Name = record.GetString(2),
                    MarkAsPaid = record.GetBoolean(3),
                    OpenCashDrawer = record.GetBoolean(6),
                },
                Amount = record.GetDecimal(4),
                Date = record.GetDateTime(5)
            };
        }
    }
}
