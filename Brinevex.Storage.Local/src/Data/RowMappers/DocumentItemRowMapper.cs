/*
 * Builds a DocumentItem, with a nested VATRate, from one SQLite result row by reading every field
 * by column position. Any query feeding this mapper must return these nine columns in exactly this
 * order.
 */
using System.Data;
using System.Data.SQLite;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class DocumentItemRowMapper : IRowMapper<DocumentItem>
    {
        public DocumentItem Map(SQLiteDataReader record)
        {
            // Only columns 6 and 7 are read with the nullable helper, so a rate's name and code
            // may be null, while the decimal columns are read directly.
            return new DocumentItem()
            {
                Uid = record.GetValue(0),
                Quantity = record.GetDecimal(1),
                ExpectedQuantity = record.GetDecimal(2),
                Discount = new Discount(record.GetDecimal(3)),
                Price = record.GetDecimal(4),
                VATRate = new VATRate()
                {
                    Uid = record.GetValue(5),
                    Name = record.GetNullableString(6),
                    Code = record.GetNullableString(7),
                    Rate = record.GetDecimal(8)
                }
            };
        }
    }
}
