/*
 * Maps one row, column by column from 0 to 12, to a PaymentType with its name, optional code and
 * shortcut key, behaviour flags and ordinal, so the ordinals must match the query's column order.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class PaymentTypeRowMapper : IRowMapper<PaymentType>
    {
        public PaymentType Map(SQLiteDataReader record)
        {
            return new PaymentType
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Code = record.GetNullableString(2),
                IsCustomerRequired = record.GetBoolean(3),
                IsFiscal = record.GetBoolean(4),
                IsSlipRequired = record.GetBoolean(5),
                IsChangeAllowed = record.GetBoolean(6),
                Ordinal = record.GetInt32(7),
                IsEnabled = record.GetBoolean(8),
                IsQuickPayment = record.GetBoolean(9),
                OpenCashDrawer = record.GetBoolean(10),
                ShortcutKey = record.GetNullableString(11),
                MarkAsPaid = record.GetBoolean(12)
            };
        }
    }
}
