using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents tax amount row mapper. Used to extract tax data for tax report.
    /// </summary>
    public class TaxAmountRowMapper : IRowMapper<TaxAmount>
    {
        #region IRowMapper methods

        /// <summary>
        /// Maps tax amount data to a TaxAmount object.
        /// </summary>
        /// <param name="record">Record</param>
        public TaxAmount Map(IDataRecord record)
        {
            // Each row describes one tax and the amount it totals to. Name is required: GetString
            // on a null name throws. Rate and Value go through different readers, GetDecimal
            // versus ToDecimal.
            return new TaxAmount
            {
                Tax = new Tax
                {
                    Id = record.GetValue(0),
                    Code = record.GetNullableString(1),
                    Name = record.GetString(2),
                    Rate = record.GetDecimal(3),
                    IsFixed = record.GetBoolean(4),
                    IsTaxOnTotal = record.GetBoolean(5)
                },
                Value = record.ToDecimal(6)
            };
        }

        #endregion
    }
}
