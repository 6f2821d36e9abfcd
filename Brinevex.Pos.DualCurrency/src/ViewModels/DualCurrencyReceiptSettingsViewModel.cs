using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.DualCurrency.ViewModels
{
    /// <summary>
    /// The second currency's settings as the settings page edits them: a copy of the stored
    /// config, written back by Save. The pattern lists preview each pattern number in order.
    /// </summary>
    public class DualCurrencyReceiptSettingsViewModel : ViewModelBase
    {
        private readonly Config config = (Config)Configuration<Config>.Instance.Clone();

        public bool IsEnabled { get => config.IsEnabled; set => config.IsEnabled = value; }

        public bool ShowOnApplicationStart { get => config.ShowOnApplicationStart; set => config.ShowOnApplicationStart = value; }

        public bool PrintExchangeRateInReceipt { get => config.PrintExchangeRateInReceipt; set => config.PrintExchangeRateInReceipt = value; }

        public bool ShowPricesInSecondCurrency { get => config.ShowPricesInSecondCurrency; set => config.ShowPricesInSecondCurrency = value; }

        public decimal Rate { get => config.Rate; set => config.Rate = value; }

        public string SecondaryCurrencySymbol { get => config.CurrencySymbol; set => config.CurrencySymbol = value; }

        /// <summary>
        /// Picked from <see cref="Locales"/>; a config with none stored starts at the current
        /// culture's name.
        /// </summary>
        public string Locale { get => config.Locale ?? CultureInfo.CurrentCulture.Name; set => config.Locale = value; }

        /// <summary>
        /// The culture names that the platform knows, as the formatter takes the locale.
        /// </summary>
        public List<string> Locales => CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => x.Name).OrderBy(x => x).ToList();

        public int PositivePattern { get => config.PositivePattern; set => config.PositivePattern = value; }

        public int NegativePattern { get => config.NegativePattern; set => config.NegativePattern = value; }

        public List<string> PositivePatterns => CurrencyFormatter.GetPositivePatterns(PatternPreview).ToList();

        public List<string> NegativePatterns => CurrencyFormatter.GetNegativePatterns(PatternPreview).ToList();

        private NumberFormatInfo PatternPreview
        {
            get
            {
                var format = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                format.CurrencySymbol = SecondaryCurrencySymbol ?? string.Empty;
                return format;
            }
        }

        /// <summary>
        /// Stores the settings; the settings page then announces the change, which drops the
        /// cached currency format.
        /// </summary>
        public void Save()
        {
            var stored = Configuration<Config>.Instance;
            stored.IsEnabled = IsEnabled;
            stored.ShowOnApplicationStart = ShowOnApplicationStart;
            stored.PrintExchangeRateInReceipt = PrintExchangeRateInReceipt;
            stored.ShowPricesInSecondCurrency = ShowPricesInSecondCurrency;
            stored.Rate = Rate;
            stored.CurrencySymbol = SecondaryCurrencySymbol;
            stored.Locale = Locale;
            stored.PositivePattern = PositivePattern;
            stored.NegativePattern = NegativePattern;
            stored.Save();
        }
    }
}
