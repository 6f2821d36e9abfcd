/*
 * Adds an MRP column to product CSV import and export. GetCSVHeaderDefinitions declares the column
 * under the key MRP with a translated caption. Import reads that column from each imported
 * product, skips blank cells, parses the rest and saves each price through IMrpService. Export
 * writes one value per product from a price map that is loaded on first use and kept for the
 * plugin instance's lifetime.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Mrp.Models;
using Brinevex.Pos.Mrp.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Brinevex.Pos.Mrp
{
    [MinVersion(Constants.MIN_VERSION)]
    public class MrpImportPlugin : IProductsImportPlugin
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(MrpImportPlugin));
        private const string MRP = "MRP";

        /// <summary>
        /// Map of all stored prices, filled on the first read of Prices and not refreshed
        /// afterwards.
        /// </summary>
        private Dictionary<object, decimal> _prices;

        private Dictionary<object, decimal> Prices
        {
            get
            {
                if (_prices == null)
                {
                    _prices = BrinevexContainer.Resolve<IMrpService>().GetMaximumRetailPrices().ToDictionary(x => x.ProductId, x => x.MaximumRetailPrice);
                }

                return _prices;
            }
        }

        public void Initialize()
        {
            logger.Info("Initializing MRP import plugin");
        }

        public IEnumerable<CSVHeaderDefinition> GetCSVHeaderDefinitions()
        {
            return new[] { new CSVHeaderDefinition(MRP, TranslationService.GetTranslation("Mrp.Product.MaximumRetailPrice")) };
        }

        public void Import(IEnumerable<ImportedProduct> products)
        {
            var service = BrinevexContainer.Resolve<IMrpService>();

            // Rows whose MRP cell is empty map to null and are filtered out, so any price already
            // stored for them is left as it is.
            products.Select(x =>
            {
                if (!ShouldImport(x))
                {
                    return null;
                }

                return new Models.ProductMaximumRetailPrice { ProductId = x.Id, MaximumRetailPrice = ParseDecimal(x.Columns[MRP]) };
            })
            .Where(x => x != null).ToList().ForEach(product =>
            {
                service.Save(product.ProductId, product.MaximumRetailPrice);
            });
        }

        public List<string> Export(Product product)
        {
            // A product with no stored price leaves price at 0 and so exports as "0". A price of
            // 12.5 exports as "12.5", converted through double and formatted in the invariant
            // culture.
            Prices.TryGetValue(product.Id, out var price);

            return new List<string>
            {
                Convert.ToDouble(price).ToString(CultureInfo.InvariantCulture)
            };
        }

        private static bool ShouldImport(ImportedProduct x)
        {
            // A blank cell means no MRP was supplied for that product.
            return !string.IsNullOrEmpty(x.Columns[MRP]);
        }

        private static decimal ParseDecimal(string val)
        {
            // Uses the invariant culture, matching Export, and yields 0 for unparsable text, so
            // "abc" imports as price 0.
            decimal.TryParse(val, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var result);

            return result;
        }

        private static string ToValidString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            if (input.IndexOf("\"") > 0 && input.IndexOf(",") > 0)
            {
                input = input.Replace("\"", "''");
            }

            if (input.IndexOf(",") >= 0)
            {
                return "\"" + input + "\"";
            }

            return input;
        }
    }
}
