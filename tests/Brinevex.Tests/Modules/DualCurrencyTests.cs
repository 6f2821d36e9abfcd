using System.Globalization;
using System.Reflection;
using Brinevex.Pos.Core;
using Brinevex.Pos.DualCurrency.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;
using Config = Brinevex.Pos.DualCurrency.Config;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class DualCurrencyTests
    {
        /// <summary>
        /// What the second currency's converter shows for an order's total once dual currency is
        /// switched on and saved on its settings page of a fresh config, its locale left as the
        /// page starts it: one euro costs 7.5345 of the shop's currency, written in the euro's own
        /// pattern ("n $" and "-n $").
        /// </summary>
        [Fact]
        public void DualCurrencySwitchedOnInItsSettingsShowsAnOrderTotalInTheSecondCurrency()
        {
            var formatter = typeof(Config).Assembly.GetType("Brinevex.Pos.DualCurrency.CurrencyFormatter");
            var clear = formatter.GetMethod("ClearCurrencyFormat", BindingFlags.NonPublic | BindingFlags.Static);
            string InEuro(decimal amount) => (string)formatter.GetMethod("FormatInSecondCurrency").Invoke(null, new object[] { amount });
            var stored = (Config)Configuration<Config>.Instance.Clone();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                new Config().Save();
                Configuration<Config>.Instance.Reload();
                using (var till = new Till())
                {
                    var order = till.NewOrder();
                    till.Add(order, till.Product("Tea", 11m, 10), 2);
                    till.Add(order, till.Product("Cake", 24m, 20), 1);
                    Assert.Null(InEuro(order.Total));

                    // The page's Save, then the module's answer to the settings screen's change.
                    new DualCurrencyReceiptSettingsViewModel { IsEnabled = true, SecondaryCurrencySymbol = "€", Rate = 7.5345m, PositivePattern = 3, NegativePattern = 8 }.Save();
                    clear.Invoke(null, null);

                    Assert.Equal(46m, order.Total);
                    Assert.Equal("6.11 €", InEuro(order.Total));
                    Assert.Equal("-6.11 €", InEuro(-order.Total));
                }
            }
            finally
            {
                stored.Save();
                stored.Reload();
                clear.Invoke(null, null);
            }
        }
    }
}
