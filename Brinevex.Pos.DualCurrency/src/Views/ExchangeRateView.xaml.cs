/*
 * Lets the user enter the exchange rate. The page binds to itself, so its properties read and
 * write the shared configuration directly. Continuing saves the configuration and raises
 * ExchangeRateChanged, which the workflow extension waits on to finish its step.
 */
using System;
using System.Globalization;

using System.Windows;

using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views;
using Brinevex.Common.Text;

namespace Brinevex.Pos.DualCurrency.Views
{
    public partial class ExchangeRateView : BrinevexPage
    {
        public event EventHandler<EventArgs> ExchangeRateChanged;

        public ExchangeRateView()
        {
            this.InitializeComponent();

            ((FrameworkElement)this.Content).DataContext = this;
        }

        public decimal ExchangeRate
        {
            get
            {
                return Configuration<Config>.Instance.Rate;
            }
            set
            {
                // An edit changes Rate at once, before any save, so code that reads the
                // configuration later sees the new value even if saving never happens.
                Configuration<Config>.Instance.Rate = value;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                // The shop's own symbol comes from the current culture, not from the
                // configuration.
                return CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            }
        }

        public string SecondaryCurrencySymbol
        {
            get
            {
                return Configuration<Config>.Instance.CurrencySymbol;
            }
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            Configuration<Config>.Instance.Save();

            ExchangeRateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
