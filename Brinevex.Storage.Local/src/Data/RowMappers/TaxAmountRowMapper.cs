/*
 * Maps one row to a TaxAmount: the tax definition in columns 0 to 5 and its amount in column 6.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class TaxAmountRowMapper : IRowMapper<TaxAmount>
    {
        public TaxAmount Map(SQLiteDataReader record)
        {
            // Nothing is summed here, unlike in TaxReportExtractor, so each row must already carry
            // the final value for its tax.
            return new TaxAmount()
            {
                Tax = new Tax()
                {
                    Id = record.GetValue(0),
                    Code = record.GetNullableString(1),
                    Name = record.GetString(2),
                    Rate = record.GetDecimal(3),
                    IsFixed = record.GetBoolean(4),
                    IsTaxOnTotal = record.GetBoolean(5)
                },
                Value = record.GetDecimal(6)
            };
        }
    }
}
