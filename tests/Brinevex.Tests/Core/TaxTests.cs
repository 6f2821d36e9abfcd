/*
 * Checks the tax handler and order arithmetic on prices that already include their tax. The tests
 * cover how an order's summary splits tax by rate, how percent and fixed cart discounts and a
 * returned line change totals and taxes, how taxes are taken out of prices, and how an order
 * summary merges lines. Each test builds its lines with Item and compares results rounded to two
 * places, so leftover decimals from dividing by 1.2 or 1.1 do not break an equality.
 */
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Xunit;

namespace Brinevex.Tests.Core
{
    public class TaxTests
    {
        private static readonly Tax Vat20 = new Tax { Id = 1L, Name = "VAT 20", Rate = 20 };
        private static readonly Tax Vat10 = new Tax { Id = 2L, Name = "VAT 10", Rate = 10 };

        /// <summary>
        /// Builds a line whose price already includes the given taxes; with no taxes the price is
        /// net. The product's Id is the price, so lines of equal price get products with equal Id.
        /// </summary>
        private static OrderItem Item(decimal price, decimal quantity, params Tax[] taxes)
        {
            return new OrderItem { Product = new Product { Id = price, Name = "P" + price }, Price = price, Quantity = quantity, Taxes = new TaxList(taxes) };
        }

        [Fact]
        public void SummaryOfAnOrderGroupsTaxesOfInclusiveExclusiveAndOverriddenPrices()
        {
            var handler = TaxHandlerResolver.GetInstance();
            var order = new Order
            {
                // 12.00 includes 20%; 10.00 before 10% becomes 11.00.
                Item(12m, 2, Vat20),
                Item(handler.GetPriceAfterTax(10m, new TaxList(new[] { Vat10 })), 1, Vat10)
            };

            // Tax override: 7.20 with 20% becomes 6.60 with 10%, from the same 6.00 before tax.
            var overridden = Item(7.2m, 1, Vat20);
            // The net part of the old price: 7.20 less its 1.20 of 20% tax.
            var priceBeforeTax = overridden.Price - handler.GetTaxAmount(overridden.Price, overridden.Taxes);
            overridden.Taxes = new TaxList(new[] { Vat10 });
            overridden.Price = handler.GetPriceAfterTax(priceBeforeTax, overridden.Taxes);
            order.Add(overridden);

            // Vat20 gets 2.00 on each of two 12.00 units, 4.00. Vat10 gets 1.00 from the 11.00
            // line and 0.60 from the overridden one, 1.60. The net amounts 20 + 10 + 6 make the
            // 36.00 subtotal, and 24 + 11 + 6.60 make the 41.60 total.
            var summary = handler.GetSummary(order, order);

            Assert.Equal(11m, decimal.Round(order[1].Price, 2));
            Assert.Equal(6.6m, decimal.Round(overridden.Price, 2));
            Assert.Equal(4m, decimal.Round(summary.Taxes.Single(x => x.Tax.Equals(Vat20)).Value, 2));
            Assert.Equal(1.6m, decimal.Round(summary.Taxes.Single(x => x.Tax.Equals(Vat10)).Value, 2));
            Assert.Equal(5.6m, decimal.Round(summary.TotalTax, 2));
            Assert.Equal(36m, decimal.Round(summary.ItemsSubtotal, 2));
            Assert.Equal(41.6m, decimal.Round(order.Total, 2));
        }

        [Fact]
        public void PercentCartDiscountLowersTotalAndTaxesAlike()
        {
            var order = new Order { Item(12m, 2, Vat20), Item(11m, 1, Vat10) };
            order.Discount = new Discount(10m);

            var summary = TaxHandlerResolver.GetInstance().GetSummary(order, order);

            // 35.00 less 10% is 31.50; Vat20's 4.00 and Vat10's 1.00 each lose the same 10%.
            Assert.Equal(31.5m, decimal.Round(order.Total, 2));
            Assert.Equal(3.6m, decimal.Round(summary.Taxes.Single(x => x.Tax.Equals(Vat20)).Value, 2));
            Assert.Equal(0.9m, decimal.Round(summary.Taxes.Single(x => x.Tax.Equals(Vat10)).Value, 2));
        }

        [Fact]
        public void FixedDiscountsBeforeTaxComeOffTheNetAmounts()
        {
            // The cart's rule, not the items' own, spreads the cart discount: net 10 and 10 less
            // 1 each, with their taxes, as the tax amounts are computed.
            var order = new Order { Item(12m, 1, Vat20), Item(11m, 1, Vat10) };
            order.Discount = new Discount(2m, DiscountType.Fixed, DiscountApplyRule.BeforeTax);

            var summary = TaxHandlerResolver.GetInstance().GetSummary(order, order);

            // Net 9 and 9 give taxes of 1.80 and 0.90, 2.70 in all, and line totals of 10.80 and
            // 9.90, 20.70.
            Assert.Equal(20.7m, decimal.Round(order.Total, 2));
            Assert.Equal(2.7m, decimal.Round(summary.TotalTax, 2));

            // A returned line's discount lowers its unit price as a sold line's does.
            var returned = Item(12m, -2, Vat20);
            returned.Discount = new Discount(2m, DiscountType.Fixed, DiscountApplyRule.BeforeTax);

            // Two units are 20 net; 2 off leaves 18, which is 21.60 with 20%, and the negative
            // quantity makes the total negative.
            Assert.Equal(-21.6m, decimal.Round(returned.Total, 2));
        }

        [Fact]
        public void RemovingAllTaxesTakesThemOutOfThePrices()
        {
            var order = new Order { Item(12m, 1, Vat20), Item(5m, 1) };

            // 12.00 loses its 2.00 of tax and becomes 10.00; the 5.00 line has no tax to lose,
            // which gives the 15.00 total.
            Assert.True(order.RemoveAllTaxes());

            Assert.Equal(10m, decimal.Round(order[0].Price, 2));
            Assert.Empty(order[0].Taxes);
            Assert.Equal(15m, decimal.Round(order.Total, 2));
            // With no tax left in the order, a second call returns false.
            Assert.False(order.RemoveAllTaxes());
        }

        [Fact]
        public void SummaryMergesMatchingLinesAndKeepsVoidedLinesApart()
        {
            var order = new Order { Item(3m, 2, Vat20), Item(3m, 1, Vat20), Item(3m, -1, Vat20), Item(4m, 1, Vat20) };
            order[1].Product = order[0].Product;
            order[2].Product = order[0].Product;

            // The two sold lines of one product merge to 3. The -1 line of that product stays a
            // line of its own, marked canceled, and the other product's line stays at 1. The
            // order's first line keeps quantity 2, so merging leaves the order's lines unchanged.
            var summary = order.GetSummary(false);

            Assert.Equal(new[] { 3m, -1m, 1m }, summary.Select(x => x.Quantity));
            Assert.True(summary[1].IsCanceled);
            Assert.Equal(2m, order[0].Quantity);
        }
    }
}
