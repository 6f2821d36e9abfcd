/*
 * Computes tax shares, discounted prices and document totals for point-of-sale items whose prices
 * already include tax. Every tax amount comes from the private GetTaxAmount, which extracts one
 * tax's portion from a tax-inclusive amount. The public methods first apply an item discount
 * (GetPriceAfterTaxAndDiscount) or a document-wide cart discount (GetItemTotalAfterCartDiscount,
 * GetItemTotal), then extract taxes from the result. GetSummary walks all items, merges per-tax
 * amounts by tax Id and adds up subtotals and the discounted total. The class keeps no state, so
 * its methods can be called in any order.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Handlers
{
    /// <summary>
    /// Provides base tax calculation methods.
    /// </summary>
    [Order(0)]
    public class DefaultTaxHandler : ITaxHandler
    {
        /// <summary>
        /// Extracts one tax's portion from a tax-inclusive amount. A fixed tax is just its rate per
        /// unit. For a percentage tax, the per-unit fixed taxes are removed from the amount first,
        /// and the remainder is split by the sum of the percentage rates. Example: amount 123,
        /// quantity 1, a 21% tax and a fixed tax of 2 gives (123 - 2) * 21 / 121 = 21.
        /// </summary>
        private static decimal GetTaxAmount(IEnumerable<Tax> taxes, Tax tax, decimal amount, decimal quantity = 1)
        {
            if (tax.IsFixed)
            {
                return quantity * tax.Rate;
            }

            decimal totalPercentageTax = 0;
            decimal totalFixedTax = 0;

            decimal totalAmount = amount;
            decimal taxPercent = tax.Rate;

            foreach (Tax t in taxes)
            {
                // Taxes flagged IsTaxOnTotal are left out of both the divisor and the fixed
                // deduction, although such a tax still uses its own rate in the result.
                if (!t.IsTaxOnTotal)
                {
                    if (t.IsFixed)
                    {
                        totalFixedTax = totalFixedTax + t.Rate * quantity;
                    }
                    else
                    {
                        totalPercentageTax += t.Rate;
                    }
                }
            }

            return ((totalAmount - totalFixedTax) * (taxPercent / (100 + totalPercentageTax))).ToValidPrice();
        }

        /// <summary>
        /// Returns one line's tax-inclusive total after the cart discount, for GetTotal and
        /// GetSummary. The two totals are the denominators that spread a fixed cart discount over
        /// the lines in proportion to each line's share. Callers fill them only for a fixed
        /// discount. Without a cart discount, the result is the item's own discounted unit price
        /// times quantity.
        /// </summary>
        private decimal GetItemTotal(ITaxable taxable, ITaxableItem item, decimal totalAfterTaxBeforeCartDiscount, decimal totalBeforeTaxBeforeCartDiscount)
        {
            decimal itemTotal = 0;

            if (taxable.Discount.IsSet())
            {
                if (taxable.Discount.DiscountType == DiscountType.Fixed)
                {
                    if (taxable.Discount.DiscountApplyRule == DiscountApplyRule.AfterTax)
                    {
                        // Example: a fixed discount of 10 on a document totalling 100 takes 3 from
                        // a line of 30, leaving 27.
                        decimal itemFixedDiscount = (taxable.Discount.Value * item.Total / totalAfterTaxBeforeCartDiscount);

                        itemTotal += (item.Total - itemFixedDiscount).ToValidPrice();
                    }
                    else
                    {
                        // Under the before-tax rule, the share is taken from the pre-tax amounts,
                        // and the line's taxes are then applied again to the reduced amount.
                        decimal itemFixedDiscount = taxable.Discount.Value * item.TotalBeforeTax / totalBeforeTaxBeforeCartDiscount;
                        decimal price = (item.TotalBeforeTax - itemFixedDiscount).ToValidPrice();

                        itemTotal = GetPriceAfterTax(price, item.Taxes);
                    }
                }
                else
                {
                    // This branch runs when DiscountType is not Fixed. IsFixedDiscount is a
                    // separate flag and, if set, makes the factor zero. A 10% discount gives a
                    // factor of 0.9.
                    decimal percent = taxable.Discount.IsFixedDiscount ? decimal.Zero : (100 - taxable.Discount.Value) / 100;
                    decimal fixedTotal = item.Quantity * item.Taxes.FixedAmount;

                    // Fixed per-unit taxes stay out of the percentage cut and are added back
                    // whole. Example: a line of 22 with fixed taxes of 2 under 10% gives 20 * 0.9
                    // + 2 = 20.
                    itemTotal += ((item.Total - fixedTotal) * percent + fixedTotal).ToValidPrice();
                }
            }
            else
            {
                itemTotal = (GetPriceAfterTaxAndDiscount(item) * item.Quantity).ToValidPrice();
            }
            return itemTotal;
        }

        /// <summary>
        /// Calculate tax amount of price
        /// </summary>
        /// <param name="price">Price</param>
        /// <param name="taxes">Taxes</param>
        /// <returns>Tax amount</returns>
        public virtual decimal GetTaxAmount(decimal price, IEnumerable<Tax> taxes)
        {
            // Each tax is extracted from the same tax-inclusive price with quantity 1, and the
            // shares are summed.
            return taxes.Sum(tax => GetTaxAmount(taxes, tax, price));
        }

        /// <summary>
        /// Calculate document items taxes
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="items">Items</param>
        /// <param name="item">Document item</param>
        /// <param name="tax">Tax</param>
        public decimal GetTaxAmount(ITaxable document, IEnumerable<ITaxableItem> items, ITaxableItem item, Tax tax)
        {
            // The tax is taken from the line total after the cart discount, and the item's
            // quantity scales any fixed tax.
            decimal itemTotal = GetItemTotalAfterCartDiscount(document, items, item);
            return GetTaxAmount(item.Taxes, tax, itemTotal, item.Quantity);
        }

        /// <summary>
        /// Calculate price after tax
        /// </summary>
        /// <param name="basePrice">Price before tax</param>
        /// <param name="taxList">Taxes</param>
        public virtual decimal GetPriceAfterTax(decimal basePrice, TaxList taxList)
        {
            // taxList.Rate is added to 1 directly, so here it acts as a fraction, unlike Tax.Rate,
            // which GetTaxAmount treats as a percentage. FixedAmount is added once to whatever
            // amount is passed. Example: base 50, Rate 0.2 and FixedAmount 2 give 62.
            return (basePrice * (1m + taxList.Rate) + taxList.FixedAmount).ToValidPrice();
        }

        /// <summary>
        /// Calculate item price after applying all discounts
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>Price after all discounts</returns>
        public virtual decimal GetPriceAfterTaxAndDiscount(ITaxableItem item)
        {
            // Returns a unit price. A zero quantity skips discounting, which keeps the per-unit
            // division by quantity from failing. An unset discount returns Price unchanged.
            if (item.Discount.IsSet() && item.Quantity != decimal.Zero)
            {
                decimal fixedAmount = item.Taxes.FixedAmount;

                if (item.Discount.DiscountType == DiscountType.Fixed)
                {
                    if (item.Discount.DiscountApplyRule == DiscountApplyRule.AfterTax)
                    {
                        // The fixed amount is subtracted and then added back, so the net effect is
                        // Price minus the discount per unit. Example: price 12, discount 6 and
                        // quantity -3 give 12 - 2 = 10.
                        return (item.Price - fixedAmount - item.Discount.GetValue() / Math.Abs(item.Quantity) + fixedAmount).ToValidPrice();
                    }
                    else
                    {
                        // Under the before-tax rule, taxes are stripped from the unit price, the
                        // per-unit discount comes off the net price, and the taxes are then
                        // applied again.
                        decimal taxAmount = GetTaxAmount(item.Price, item.Taxes);
                        // Like the line above, Math.Abs keeps the per-unit discount positive.
                        decimal discountedPrice = (item.Price - taxAmount - item.Discount.GetValue() / Math.Abs(item.Quantity));
                        return GetPriceAfterTax(discountedPrice, item.Taxes);
                    }
                }

                // For a percentage discount, fixed taxes stay out of the cut. Example: price 12,
                // fixed tax 2 and 10% give 10 * 0.9 + 2 = 11.
                return ((item.Price - fixedAmount) * ((100 - item.Discount.GetValue()) / 100) + item.Taxes.FixedAmount).ToValidPrice();
            }

            return item.Price;
        }

        /// <summary>
        /// Calculate total before tax after applying all discounts
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>Item total before tax after discounts</returns>
        public decimal GetTotalBeforeTaxAfterDiscount(ITaxableItem item)
        {
            // This is the line total after the item discount only. Each tax's share is extracted
            // from it and subtracted to get the pre-tax figure.
            decimal itemTotal = (GetPriceAfterTaxAndDiscount(item) * item.Quantity);
            return (itemTotal - item.Taxes.Sum(x => GetTaxAmount(item.Taxes, x, itemTotal, item.Quantity))).ToValidPrice();
        }

        /// <summary>
        /// Calculate item's total after all taxable discounts.
        /// </summary>
        /// <param name="taxable">Taxable document</param>
        /// <param name="items">Items</param>
        /// <param name="item">Item to calculate</param>
        /// <returns>Item's total</returns>
        public virtual decimal GetItemTotalAfterCartDiscount(ITaxable taxable, IEnumerable<ITaxableItem> items, ITaxableItem item)
        {
            if (!taxable.Discount.IsSet())
            {
                return item.Total;
            }

            decimal itemTotal;

            // This branches on IsFixedDiscount, whereas GetItemTotal chooses its branch by
            // DiscountType.
            if (taxable.Discount.IsFixedDiscount)
            {
                if (taxable.Discount.DiscountApplyRule == DiscountApplyRule.AfterTax)
                {
                    itemTotal = item.Total;
                    decimal totalFixedTaxes = items.Sum(x => x.Quantity * x.Taxes.FixedAmount);

                    // Fixed taxes are left out of both the line and the document amounts. Adding
                    // Value back to taxable.Total treats that total as already net of the
                    // discount. Example: lines of 60 and 40, no fixed taxes, discount 10 and
                    // taxable.Total 90 give a denominator of 100, so the 60 line keeps 54.
                    decimal itemFixedDiscount = taxable.Discount.Value * (itemTotal - item.Quantity * item.Taxes.FixedAmount) / (taxable.Total - totalFixedTaxes + taxable.Discount.Value);

                    return (itemTotal - itemFixedDiscount).ToValidPrice();
                }
                else
                {
                    itemTotal = item.TotalBeforeTax;
                    decimal totalBeforeTax = items.Sum(x => x.TotalBeforeTax);

                    // The discount is shared out by pre-tax amount, and the reduced amount is then
                    // re-taxed with GetPriceAfterTax.
                    decimal itemFixedDiscount = taxable.Discount.Value * itemTotal / totalBeforeTax;
                    decimal price = (itemTotal - itemFixedDiscount).ToValidPrice();

                    return GetPriceAfterTax(price, item.Taxes);
                }
            }
            else
            {
                decimal fixedAmount = item.Taxes.FixedAmount * item.Quantity;
                // For a percentage cart discount, fixed per-unit taxes are left out of the cut and
                // added back.
                return ((item.Total - fixedAmount) * (1 - taxable.Discount.Value / 100) + fixedAmount).ToValidPrice();
            }
        }

        /// <summary>
        /// Calculate taxable's total sum.
        /// </summary>
        /// <param name="taxable">Taxable document</param>
        /// <param name="items">Items</param>
        /// <returns>Taxable's total</returns>
        public virtual decimal GetTotal(ITaxable taxable, IEnumerable<ITaxableItem> items)
        {
            decimal totalBeforeCartDiscount = 0;
            decimal totalBeforeTaxBeforeCartDiscount = 0;

            // Only a fixed cart discount needs these denominators; they stay zero otherwise.
            if (taxable.Discount.IsSet() && taxable.Discount.IsFixedDiscount)
            {
                foreach (ITaxableItem item in items)
                {
                    totalBeforeCartDiscount += item.Total;
                    totalBeforeTaxBeforeCartDiscount += item.TotalBeforeTax;
                }

                // A zero document total would be a zero divisor in the proportional split, so the
                // total is returned as zero instead.
                if (totalBeforeCartDiscount == decimal.Zero)
                {
                    return decimal.Zero;
                }
            }

            return items.Sum(item => GetItemTotal(taxable, item, totalBeforeCartDiscount, totalBeforeTaxBeforeCartDiscount));
        }

        /// <summary>
        /// Returns a tax summary.
        /// </summary>
        /// <param name="taxable">Taxable document</param>
        /// <param name="items">Items</param>
        /// <returns>Summary</returns>
        public virtual TaxSummary GetSummary(ITaxable taxable, IEnumerable<ITaxableItem> items)
        {
            // items is enumerated several times here and again inside GetTaxAmount, so it should
            // yield the same items each time.
            TaxSummary result = new TaxSummary();

            decimal totalBeforeCartDiscount = 0;

            if (taxable.Discount.IsSet() && taxable.Discount.IsFixedDiscount)
            {
                totalBeforeCartDiscount = items.Sum(x => x.Total);

                // With nothing to spread a fixed discount over, an empty summary is returned.
                if (totalBeforeCartDiscount == decimal.Zero)
                {
                    return result;
                }
            }

            // Keying by tax Id merges the same tax on different lines into one TaxAmount.
            Dictionary<object, TaxAmount> taxes = new Dictionary<object, TaxAmount>();

            result.ItemsSubtotal = items.Sum(item => item.TotalBeforeTax.ToValidPrice());

            foreach (ITaxableItem item in items)
            {
                // Sum runs the lambda once per tax, and the lambda also records each amount in the
                // dictionary as a side effect.
                decimal itemTaxesAmount = item.Taxes.Sum(tax =>
                 {
                     decimal taxAmount = GetTaxAmount(taxable, items, item, tax);

                     if (taxes.ContainsKey(tax.Id))
                     {
                         taxes[tax.Id].Value += taxAmount;
                     }
                     else
                     {
                         taxes.Add(tax.Id, new TaxAmount(tax, taxAmount));
                     }

                     return taxAmount;
                 });

                decimal taxExcudedAmount = 0;

                // Any discount makes the amounts above differ from those on the undiscounted
                // price, so the excluded tax is recomputed. Without discounts, the amounts can be
                // reused.
                if (taxable.Discount.IsSet() || item.Discount.IsSet())
                {
                    //Calculate amount of taxes that is not included in total calculation (item quantity included if tax is not item's based)
                    taxExcudedAmount = item.Taxes.Where(x => !x.IsTaxOnTotal && !x.IsFixed).Sum(x => GetTaxAmount(item.Taxes, x, item.Price.ToValidPrice() * item.Quantity, item.Quantity)) +
                        item.Taxes.FixedAmount * item.Quantity;
                }
                else
                {
                    taxExcudedAmount = itemTaxesAmount;
                }

                // This undiscounted line amount is the base for the before-discount totals.
                decimal itemTotal = (item.Price * item.Quantity);

                result.SubtotalBeforeDiscount += (itemTotal - taxExcudedAmount).Round();
                result.TotalBeforeDiscount += itemTotal.Round();

                // ItemsSubtotal, the sum of pre-tax line totals, serves as the before-tax
                // denominator for a fixed cart discount.
                result.Total += GetItemTotal(taxable, item, totalBeforeCartDiscount, result.ItemsSubtotal);
            }

            foreach (KeyValuePair<object, TaxAmount> taxAmount in taxes)
            {
                result.Taxes.Add(taxAmount.Value);
                // Each merged tax is rounded once, after all lines have been added, not line by
                // line.
                result.TotalTax += taxAmount.Value.Value.Round();
            }

            return result;
        }
    }
}
