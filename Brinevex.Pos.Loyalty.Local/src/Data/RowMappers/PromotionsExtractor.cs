/*
 * Folds the joined rows of the active-promotions query into whole promotions: each id gets one
 * Promotion built from its first row, and every row, that first one included, adds one item. Item
 * columns sit at 8–15 and the display name at 16, matching the select list plus the name column
 * each UNION branch appends. Grouping by id is needed because one promotion's rows can come from
 * different branches and arrive apart.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Brinevex.Pos.Loyalty.Local.Data.RowMappers
{
    /// <summary>
    /// Promotion <see cref="IDataExtractor{Promotion}" /> implementation
    /// </summary>
    public class PromotionsExtractor : IDataExtractor<Promotion>
    {
        /// <summary>
        /// Extracts data from provided reader record
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <returns>Extracted promotions</returns>
        public IEnumerable<Promotion> Extract(IDataReader reader)
        {
            // Keys are the boxed ids from GetValue; an object-keyed dictionary compares them with
            // Equals, so two boxed ids of the same value and type match.
            var map = new Dictionary<object, Promotion>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                // Later rows for an id skip the header and only add their item.
                if (!map.ContainsKey(id))
                {
                    map.Add(id, new Promotion()
                    {
                        Id = id,
                        Name = reader.GetString(1),
                        StartDate = reader.GetNullableDateTime(2),
                        StartTime = reader.GetDateTime(3),
                        EndDate = reader.GetNullableDateTime(4),
                        EndTime = reader.GetDateTime(5),
                        DaysOfWeek = (PromotionDayOfWeek)reader.GetInt32(6),
                        IsEnabled = reader.GetBoolean(7)
                    });
                }

                // Same rule as PromotionItemRowMapper: Product builds a Product, anything else a
                // ProductGroup.
                var target = (DiscountTarget)reader.GetInt32(9);

                PosItem item = null;

                if(target == DiscountTarget.Product)
                {
                    item = new Product()
                    {
                        Id = reader.GetValue(8),
                        Name = reader.GetString(16)
                    };
                }
                else
                {
                    item = new ProductGroup()
                    {
                        Id = reader.GetValue(8),
                        Name = reader.GetString(16)
                    };
                }

                var promotionItem = new PromotionItem()
                {
                    Item = item,
                    Target = target,
                    PriceType = (PromotionPriceType)reader.GetInt32(10),
                    Value = reader.GetDecimal(11),
                    IsConditional = reader.GetBoolean(12),
                };

                // Condition is filled after construction, on the instance the new item already
                // holds.
                promotionItem.Condition.Quantity = reader.GetDecimal(13);
                promotionItem.Condition.ConditionType = (PromotionConditionType)reader.GetInt32(14);
                promotionItem.Condition.QuantityLimit = reader.GetDecimal(15);

                map[id].Items.Add(promotionItem);
            }

            // An empty reader gives an empty collection; Dictionary.Values makes no ordering
            // promise.
            return map.Values;
        }
    }
}
