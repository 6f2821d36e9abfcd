/*
 * Adds a single Quantity column to product CSV export and ignores that column on import. Stock
 * quantities for all products are loaded once per plugin instance through an empty StockFilter and
 * keyed by product id. Export looks each product up there and falls back to 0.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Stock.Management
{
    public class ProductsStockImportPlugin : IProductsImportPlugin
    {
        #region Properties

        /// <summary>
        /// Built on first access and cached for the plugin's lifetime. Two stock items with the
        /// same Product.Id would make ToDictionary throw.
        /// </summary>
        private Dictionary<object, decimal> Quantities
        {
            get
            {
                if (_quantities == null)
                {
                    // No stock service is registered in an edition without stock control;
                    // every product then exports as 0.
                    _quantities = BrinevexContainer.Resolve<IStockService>()
                        ?.GetStockItems(new StockFilter())
                        .ToDictionary(x => x.Product.Id, x => x.Quantity) ?? new Dictionary<object, decimal>();
                }

                return _quantities;
            }
        }

        #endregion

        #region Fields

        private Dictionary<object, decimal> _quantities;

        /// <summary>
        /// Column key shared with the header definition.
        /// </summary>
        const string QUANTITY = "Quantity";

        #endregion

        #region IProductsImportPlugin

        /// <summary>
        /// Returns one value per product, matching the single header from GetCSVHeaderDefinitions
        /// in count and order.
        /// </summary>
        public List<string> Export(Product product)
        {
            if (!Quantities.TryGetValue(product.Id, out decimal quantity))
            {
                quantity = 0;
            }

            // Converting to double before formatting drops trailing decimal zeros: 3.000m becomes
            // "3" and 12.50m becomes "12.5". Invariant culture keeps the dot separator.
            return new List<string>()
            {
                Convert.ToDouble(quantity).ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        public IEnumerable<CSVHeaderDefinition> GetCSVHeaderDefinitions()
        {
            return new CSVHeaderDefinition[]
            {
                new CSVHeaderDefinition(QUANTITY, Brinevex.Common.Text.TranslationService.GetTranslation("Management.Products.Import.Csv.Fields.Quantity")),
            };
        }

        /// <summary>
        /// Imported quantity values are ignored, and stock is not changed on import.
        /// </summary>
        public void Import(IEnumerable<ImportedProduct> products)
        {
            // Do nothing.
        }

        #endregion

        #region IPlugin

        public void Initialize()
        {

        }

        #endregion
    }
}
