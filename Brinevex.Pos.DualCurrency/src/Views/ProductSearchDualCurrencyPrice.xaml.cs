/*
 * Shows a label for the price in the second currency in the product-search details region; the
 * control is collapsed when dual currency is off.
 */
using System.Windows;
using System.Windows.Controls;

using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;

using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Common.Text;

namespace Brinevex.Pos.DualCurrency.Views
{
    [Region("SearchProductDetails")]
    public partial class ProductSearchDualCurrencyPrice : UserControl, IPlugin
    {
        private Product Product
        {
            get
            {
                // Null whenever the data context is not a Product.
                return this.DataContext as Product;
            }
        }

        public ProductSearchDualCurrencyPrice()
        {
            this.InitializeComponent();

            this.Visibility = Configuration<Config>.Instance.IsEnabled ? Visibility.Visible : Visibility.Collapsed;

            if (Configuration<Config>.Instance.IsEnabled)
            {
                // The translated label is a format string whose {0} receives the second currency's
                // symbol.
                tbPriceInCurrency.Text = string.Format(TranslationService.GetTranslation("DualCurrency.Product.Price"), Configuration<Config>.Instance.CurrencySymbol);
            }
        }

        public void Initialize()
        {
        }
    }
}
