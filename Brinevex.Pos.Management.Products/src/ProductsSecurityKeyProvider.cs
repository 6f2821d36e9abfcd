/*
 * Supplies two ordered security keys, one for products and one for tax rates, both placed in the
 * translated Management group.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Management.Products
{
    public class ProductsSecurityKeyProvider : ISecurityKeyProvider
    {
        /// <summary>
        /// A new array is built on every read, so the display names are translated again each time
        /// Keys is accessed.
        /// </summary>
        public IEnumerable<SecurityKey> Keys => new[] { 
            new OrderedSecurityKey("Management.Products", 200) {
                DisplayName = TranslationService.GetTranslation("Management.Products"),
                SecurityGroup = TranslationService.GetTranslation("Management")
            },
            new OrderedSecurityKey("Management.TaxRates", 900) {
                DisplayName = TranslationService.GetTranslation("Management.Products.Taxes"),
                SecurityGroup = TranslationService.GetTranslation("Management")
            },
        };

        public void Initialize() { }
    }
}
