/*
 * Turns one row of the per-promotion item query into a PromotionItem, reading Uid at 0,
 * DiscountType at 1, the pricing and condition fields at 2–7, and the display name at 8.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using System;
using System.Data.SQLite;
using System.Text;

namespace Brinevex.Pos.Loyalty.Local.Data.RowMappers
{
    /// <summary>
    /// Promotion item <see cref="IRowMapper{T}" /> implementation
    /// </summary>
    public class PromotionItemRowMapper : IRowMapper<PromotionItem>
    {
        /// <summary>
        /// Maps provided data record
        /// </summary>
        /// <param name="record">Record to map</param>
        /// <returns>Mapped entity</returns>
        public PromotionItem Map(SQLiteDataReader record)
        {
            // The target decides which PosItem type wraps the Uid and name; any target other than
            // DiscountTarget.Product becomes a ProductGroup, including the Uid 0 'Products' row.
            var target = (DiscountTarget)record.GetInt32(1);

            PosItem item = null;

            if (target == DiscountTarget.Product)
            {
                item = new Product()
                {
                    Id = record.GetValue(0),
                    Name = record.GetString(8)
                };
            }
            else
            {
                item = new ProductGroup()
                {
                    Id = record.GetValue(0),
                    Name = record.GetString(8)
                };
            }
            // The Condition block has no new, so it sets properties on the Condition instance the
            // item already holds. Numeric columns go through Convert.ToDecimal, which accepts
            // whatever numeric type GetValue returns.
            return new Models.PromotionItem()
            {
                Item = item,
                Target = target,
                PriceType = (PromotionPriceType)record.GetInt32(2),
                Value = Convert.ToDecimal(record.GetValue(3)),
                IsConditional = record.GetBoolean(4),
                Condition =
                {
                    Quantity = Convert.ToDecimal(record.GetValue(5)),
                    ConditionType = (PromotionConditionType)record.GetInt32(6),
                    QuantityLimit = Convert.ToDecimal(record.GetValue(7)),
                }
            };
        }
    }
}
