/*
 * Maps a discount row to a CustomerDiscount whose Item is a Product or a ProductGroup, chosen by
 * the target code in column 0.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;
using System.Text;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class CustomerDiscountRowMapper : IRowMapper<CustomerDiscount>
    {
        public CustomerDiscount Map(SQLiteDataReader record)
        {
            var discountTarget = (DiscountTarget)record.GetInt32(0);

            var id = record.GetValue(1);

            // Only DiscountTarget.Product yields a Product, and every other code falls to
            // ProductGroup. Both kinds take their id from column 1 and their name from column 3.
            var target = (discountTarget == DiscountTarget.Product) ?
                (PosItem)new Product { Id = id, Name = record.GetString(3) } :
                (PosItem)new ProductGroup { Id = id, Name = record.GetString(3) };

            return new CustomerDiscount()
            {
                DiscountType = discountTarget,
                Value = record.GetDecimal(2),
                Item = target
            };
        }
    }
}
