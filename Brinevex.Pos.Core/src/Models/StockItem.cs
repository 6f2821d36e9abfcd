using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A product's quantity in stock with the value of that quantity at sale and cost prices.
    /// </summary>
    public class StockItem : ICloneable
    {
        public Product Product { get; set; }

        public decimal Quantity { get; set; }

        public decimal TotalBeforeTax { get; set; }

        public decimal TotalAfterTax { get; set; }

        public decimal TotalCostBeforeTax { get; set; }

        public decimal TotalCost { get; set; }

        /// <summary>
        /// Shallow copy; the copy shares the Product.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
