/*
 * Describes one entry of a promotion: the product or product group it targets, how its price
 * changes (a discount or a fixed price, with a value) and an optional quantity condition.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Loyalty
{
    public enum PromotionPriceType { Discount, FixedPrice }
    public enum PromotionConditionType { ApplyToAll, Limit, Config }
}

namespace Brinevex.Pos.Loyalty.Models
{
    public class PromotionItem
    {
        public PosItem Item { get; set; }
        public DiscountTarget Target { get; set; }
        /// <summary>
        /// Target decides which matching pass in PromotionService finds this entry: product entries
        /// are tried first, group entries after them.
        /// </summary>
        public bool IsProduct
        {
            get
            {
                return Target == DiscountTarget.Product;
            }
        }
        public bool IsProductGroup
        {
            get
            {
                return Target == DiscountTarget.Group;
            }
        }

        public PromotionPriceType PriceType { get; set; }
        public decimal Value { get; set; }

        public bool IsConditional { get; set; }

        public override string ToString()
        {
            return Item.Name ?? base.ToString();
        }

        public PromotionCondition Condition { get; set; } = new PromotionCondition();

        public class PromotionCondition : ICloneable
        {
            public decimal Quantity { get; set; }
            public PromotionConditionType ConditionType { get; set; }
            
            public decimal QuantityLimit { get; set; }

            /// <summary>
            /// A memberwise copy is independent of its source because every member is a decimal or
            /// an enum value.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }
        }
    }
}
