/*
 * Holds the dual-currency settings read from Config.xml. Rate defaults to 1, which the module and
 * item loader treat as no conversion, and the two pattern numbers choose layouts in
 * CurrencyFormatter.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.DualCurrency
{
    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        public bool IsEnabled { get; set; }
        public bool ShowOnApplicationStart { get; set; } = true;
        public bool PrintExchangeRateInReceipt { get; set; } = true;
        public string Locale { get; set; }
        public decimal Rate { get; set; } = 1;
        public string CurrencySymbol { get; set; }
        public int PositivePattern { get; set; }
        public int NegativePattern { get; set; }
        public bool ShowPricesInSecondCurrency { get; set; }
    }
}
