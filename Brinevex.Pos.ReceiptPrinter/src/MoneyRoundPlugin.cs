/*
 * Rounds prices to the configured decimal places with Math.Round's default to-even rule, so 2.345
 * at two places becomes 2.34.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.ReceiptPrinter
{
    public class MoneyRoundPlugin : IMoneyRoundPlugin
    {
        public void Initialize()
        {
        }

        public decimal ToRoundPrice(decimal value)
        {
            return System.Math.Round(value, Configuration<Config>.Instance.DecimalPlaces);
        }
    }
}
