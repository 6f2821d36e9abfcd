using System;
using System.Globalization;
using System.Reflection;
using Brinevex.Pos.Core;
using Brinevex.Tests.Storage;
using Xunit;
using Config = Brinevex.Pos.DualCurrency.Config;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class DualCurrencyTests
    {
        /// <summary>
        /// What the second currency's converter shows for an order's total: one euro costs 7.5345
        /// of the shop's currency, written in the euro's own pattern ("n $" and "-n $").
        /// </summary>
        [Fact]
        public void OrderTotalIsShownInTheSecondCurrencyAtTheExchangeRate()
        {
            var formatter = typeof(Config).Assembly.GetType("Brinevex.Pos.DualCurrency.CurrencyFormatter");
            var clear = formatter.GetMethod("ClearCurrencyFormat", BindingFlags.NonPublic | BindingFlags.Static);
            var config = Configuration<Config>.Instance;
            var stored = (Config)config.Clone();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            (config.Locale, config.CurrencySymbol, config.Rate, config.PositivePattern, config.NegativePattern) = ("de-DE", "€", 7.5345m, 3, 8);
            clear.Invoke(null, null);
            try
            {
                using (var till = new Till())
                {
                    var order = till.NewOrder();
                    till.Add(order, till.Product("Tea", 11m, 10), 2);
                    till.Add(order, till.Product("Cake", 24m, 20), 1);

                    string InEuro(decimal amount) => (string)formatter.GetMethod("FormatInSecondCurrency").Invoke(null, new object[] { amount });
                    Assert.Equal(46m, order.Total);
                    Assert.Equal("6.11 €", InEuro(order.Total));
                    Assert.Equal("-6.11 €", InEuro(-order.Total));
                }
            }
            finally
            {
                (config.Locale, config.CurrencySymbol, config.Rate, config.PositivePattern, config.NegativePattern) = (stored.Locale, stored.CurrencySymbol, stored.Rate, stored.PositivePattern, stored.NegativePattern);
                clear.Invoke(null, null);
            }
        }
    }
}
