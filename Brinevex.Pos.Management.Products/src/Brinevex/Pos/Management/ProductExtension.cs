/*
 * Converts between a product's cost, markup percent and sale price, using the product's own cost
 * unless another cost is passed in.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Linq;

namespace Brinevex.Pos.Management
{
    public static class ProductExtension
    {
        public static decimal GetSalePriceBasedOnCostAndMarkup(this Product product, decimal? costPrice = null)
        {
            return ((costPrice ?? product.Cost) * (1 + product.Markup / 100M)).ToValidPrice();
        }

        public static decimal GetMarkupFromCostAndSalePrice(this Product product, decimal? costPrice = null)
        {
            if (costPrice == null)
                costPrice = product.Cost;

            // A zero cost would divide by zero in the markup formula, so the markup is reported as
            // 0.
            if (costPrice == 0M)
                return 0;

            // For tax-inclusive prices the cost is taxed first, so it is compared with a price
            // that already contains tax.
            if (product.IsTaxInclusivePrice && product.Taxes.Any())
            {
                costPrice = TaxHandlerResolver.GetInstance().GetPriceAfterTax(costPrice.Value, product.Taxes).Round();
            }

            // With price 12.5 and cost 10, this gives (1.25 - 1) * 100 = 25 percent.
            return (((product.Price / costPrice.Value) - 1) * 100).ToValidPrice().Trim();
        }
    }
}
