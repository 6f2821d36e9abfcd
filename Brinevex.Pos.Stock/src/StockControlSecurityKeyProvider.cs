/*
 * Supplies the security keys this module registers: one permission for accepting sales that would
 * take stock below zero, and one access key for the stock management screen. The key list is built
 * on the first read of Keys and then cached, so the translated names are fetched at that moment.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Stock
{
    public class StockControlSecurityKeyProvider : ISecurityKeyProvider, IPlugin
    {
        private IEnumerable<SecurityKey> _keys;

        public IEnumerable<SecurityKey> Keys
        {
            get
            {
                if (_keys == null)
                {
                    // The first key's name matches SECURITY_KEY in StockItemValidator, and the
                    // second matches the access key on StockManagementView. Only the second passes
                    // an order value (300).
                    _keys = new OrderedSecurityKey[]
                    {
                        new OrderedSecurityKey("Stock.Control.NegativeQuantity")
                        {
                            DisplayName = TranslationService.GetTranslation("Stock.Control.NegativeQuantity"),
                            SecurityGroup = TranslationService.GetTranslation("Users.Security.Group.Sales"),
                            Description = TranslationService.GetTranslation("Stock.Control.NegativeQuantity.Security.Description")
                        },
                        new OrderedSecurityKey("Management.Stock", 300)
                        {
                            DisplayName = TranslationService.GetTranslation("Stock"),
                            SecurityGroup = TranslationService.GetTranslation("Management"),
                        }
                    };
                }

                return _keys;
            }
        }

        /// <summary>
        /// Nothing to set up here, because Keys builds its list on first use.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
