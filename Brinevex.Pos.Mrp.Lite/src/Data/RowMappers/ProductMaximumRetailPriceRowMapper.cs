/*
 * Turns one SQLite result row into a ProductMaximumRetailPrice by column position, so every query
 * using it must select the product id first and the price second.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Mrp.Models;
using System.Data.SQLite;

namespace Brinevex.Pos.Mrp.Lite.Data.RowMappers
{
    internal class ProductMaximumRetailPriceRowMapper : IRowMapper<ProductMaximumRetailPrice>
    {
        public ProductMaximumRetailPrice Map(SQLiteDataReader record)
        {
            return new ProductMaximumRetailPrice
            {
                ProductId = record.GetValue(0),
                MaximumRetailPrice = record.GetDecimal(1)
            };
        }
    }
}
