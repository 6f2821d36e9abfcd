/*
 * Records each tax-exclusive product's base price when first mapped, then, once its taxes are
 * mapped, sets its price to the after-tax amount computed from that recorded base.
 */
using System.Collections.Generic;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class PosProductExtractor : ProductExtractor
    {
        private Dictionary<object, decimal> idToPriceDictionary;

        protected override void OnExtractStarted()
        {
            // Recreated per extraction, so ids from earlier runs don't carry over.
            idToPriceDictionary = new Dictionary<object, decimal>();
        }

        protected override void OnProductMapped(Product product)
        {
            if (!product.IsTaxInclusivePrice && !idToPriceDictionary.ContainsKey(product.Id))
            {
                idToPriceDictionary.Add(product.Id, product.Price);
            }
        }

        protected override void OnTaxMapped(Product product)
        {
            if (!product.IsTaxInclusivePrice)
            {
                // Reads the recorded base rather than product.Price, so a repeated call for the
                // same id never taxes an already taxed price.
                product.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(idToPriceDictionary[product.Id], product.Taxes);
            }
        }
    }
}
