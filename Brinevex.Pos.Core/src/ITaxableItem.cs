/*
 * Item-level view used for tax, with quantity, price, totals before and after tax, and a discount.
 * Taxes is the only settable member.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface ITaxableItem
    {
        decimal Quantity { get; }
        decimal Total { get; }
        decimal TotalBeforeTax { get; }
        TaxList Taxes { get; set; }
        decimal Price { get; }
        Discount Discount { get; }
    }
}
