/*
 * Turns one row of a payment type query into a PaymentType by column position, so the query's
 * select list must keep exactly this order of thirteen columns, 0 to 12.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents PaymentType row mapper.
    /// </summary>
    public class PaymentTypeRowMapper : IRowMapper<PaymentType>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        /// <returns>Model</returns>
        public PaymentType Map(IDataRecord record)
        {
            // Only Code (2) and ShortcutKey (11) go through the nullable string helper. The
            // boolean and integer columns use the typed getters, so those columns must hold
            // values. Id keeps whatever object type the provider returns.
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
