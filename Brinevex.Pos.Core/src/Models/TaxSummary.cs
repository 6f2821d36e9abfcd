using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Totals of a taxable document with its tax amounts, one per tax.
    /// </summary>
    public class TaxSummary
    {
        /// <summary>
        /// Sum of the items' totals before tax, before the document discount.
        /// </summary>
        public decimal ItemsSubtotal { get; set; }

        public decimal SubtotalBeforeDiscount { get; set; }

        public decimal TotalBeforeDiscount { get; set; }

        public decimal TotalTax { get; set; }

        public decimal Total { get; set; }

        public List<TaxAmount> Taxes { get; } = new List<TaxAmount>();
    }
}
