/*
 * Plugin that describes its CSV header definitions, imports a batch of imported products and
 * exports one product.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IProductsImportPlugin : IPlugin
    {
        IEnumerable<CSVHeaderDefinition> GetCSVHeaderDefinitions();

        void Import(IEnumerable<ImportedProduct> products);

        /// <summary>
        /// Export turns a single product into a list of strings.
        /// </summary>
        List<string> Export(Product product);
    }
}
