/*
 * Gives products the dual-currency data template when dual currency is enabled, second-currency
 * prices are switched on and the rate is not 1; every other item gets null.
 */
using Brinevex.Pos.Core;
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.DualCurrency
{
    public class DualCurrencyPosItemTemplateLoader : IPosItemTemplateLoader
    {
        private const string DATA_TEMPLATE_NAME = "DualCurrencyProductVisualItemTemplate";

        public string GetDataTemplate(PosItem item)
        {
            if (ShouldHandle(item))
            {
                return DATA_TEMPLATE_NAME;
            }

            return null; 
        }

        private bool ShouldHandle(PosItem item)
        {
            if (Configuration<Config>.Instance.IsEnabled &&
                Configuration<Config>.Instance.ShowPricesInSecondCurrency &&
                Configuration<Config>.Instance.Rate != 1)
            {
                if (item is Product product)
                {
                    // Only Product items qualify, and products priced at zero keep the standard
                    // template.
                    return product.Price != 0;
                }
            }

            return false;
        }

        public void Initialize()
        {
        }
    }
}
