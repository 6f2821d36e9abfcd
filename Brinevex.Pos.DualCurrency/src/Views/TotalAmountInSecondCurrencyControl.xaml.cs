/*
 * Puts the total in the second currency into the total-amount region. The control is collapsed
 * only if dual currency is disabled when it is built, so enabling it later needs a new instance.
 */
using System.Windows;
using System.Windows.Controls;

using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;

using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation.Views;

namespace Brinevex.Pos.DualCurrency.Views
{
    [Region("TotalAmount")]
    public partial class TotalAmountInSecondCurrencyControl : UserControl, IPlugin
    {
        public TotalAmountInSecondCurrencyControl()
        {
            this.InitializeComponent();

            if (!Configuration<Config>.Instance.IsEnabled)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        public void Initialize()
        {
        }
    }
}
