/*
 * Maps a row to a Product holding only PLU, name, price and a one-entry tax list whose Tax has
 * just a code, from columns 0 to 3.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class FiscalProductRowMapper : IRowMapper<Product>
    {
        public Product Map(SQLiteDataReader record)
        {
            var product = new Product();

            product.PLU = record.GetInt32(0);
            product.Name = record.GetString(1);

            product.Taxes = new TaxList(new[] { new Tax { Code = record.GetNullableString(2) } });

            product.Price = record.GetDecimal(3);

            return product;
        }
    }
}
