/*
 * Holds the product-management settings, which the ConfigurationAttribute ties to the
 * Products.properties file.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Management.Products
{
    [ConfigurationAttribute("Products.properties")]
    public class Config : Configuration<Config>
    {
        private object _taxRateId;
        public object TaxRateId { get { return _taxRateId; } 
            set 
            {
                _taxRateId = value;

                // Setting TaxRateId also appends it to DefaultTaxes unless it is null or already
                // listed, so the chosen rate joins the defaults.
                if(value != null && !DefaultTaxes.Contains(value))
                {
                    DefaultTaxes.Add(value);
                }
            }
        }

        public bool CostPriceMarkupChange { get; set; }

        public System.Collections.Generic.List<object> DefaultTaxes { get; set; } = new System.Collections.Generic.List<object>();

        public PriceTagsLayout PriceTagsLayout { get; set; } = new PriceTagsLayout();

        public Config()
        {
        }
    }
}
