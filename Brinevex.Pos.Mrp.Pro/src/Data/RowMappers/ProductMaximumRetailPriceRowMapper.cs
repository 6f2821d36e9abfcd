/*
 * Builds a ProductMaximumRetailPrice from one result row by position: column 0 becomes the untyped
 * product Id and column 1 the decimal price.
 */
using Brinevex.Data;
using Brinevex.Pos.Mrp.Models;
using System.Data;

namespace Brinevex.Pos.Mrp.Pro.Data.RowMappers
{
    internal class ProductMaximumRetailPriceRowMapper : IRowMapper<ProductMaximumRetailPrice>
    {
        public ProductMaximumRetailPrice Map(IDataRecord record)
        {
            return new ProductMaximumRetailPrice()
            {
                ProductId = record.GetValue(0),
                MaximumRetailPrice = record.GetDecimal(1)
            };
        }
    }
}
