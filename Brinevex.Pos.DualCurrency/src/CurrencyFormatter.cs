/*
 * Formats amounts in the second currency using a culture built from the configured locale, symbol
 * and pattern numbers. The separators come from the current culture and the decimal digits from
 * FormatProviderResolver. Format chooses a composite format string from the positive or negative
 * pattern and fills in the symbol and the amount. The culture is kept in a static field until
 * ClearCurrencyFormat drops it, so new settings apply on the next NumberFormat read.
 * GetPositivePatterns and GetNegativePatterns show a fixed sample amount in every layout, in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.DualCurrency
{
    internal static class CurrencyFormatter
    {
        /// <summary>
        /// The order matches the cases of GetPositivePattern, so entry i previews pattern i, with
        /// {0} the symbol and {1} the amount at one decimal.
        /// </summary>
        private static readonly List<string> POSITIVE_PATTERNS = new List<string>()
        {
            "{0}{1:N1}",
            "{1:N1}{0}",
            "{0} {1:N1}",
            "{1:N1} {0}"
        };

        /// <summary>
        /// Sixteen previews in the order of GetNegativePattern's cases 0 to 15; the bracketed
        /// layouts carry no minus sign.
        /// </summary>
        private static readonly List<string> NEGATIVE_PATTERNS = new List<string>()
        {
            "({0}{1:N1})",
            "-{0}{1:N1}",
            "{0}-{1:N1}",
            "{0}{1:N1}-",
            "({1:N1}{0})",
            "-{1:N1}{0}",
            "{1:N1}-{0}",
            "{1:N1}{0}-",
            "-{1:N1} {0}",
            "-{0} {1:N1}",
            "{1:N1} {0}-",
            "{0} {1:N1}-",
            "{0} -{1:N1}",
            "{1:N1}- {0}",
            "({0} {1:N1})",
            "({1:N1} {0})"
        };

        /// <summary>
        /// Null until NumberFormat is first read, and null again after ClearCurrencyFormat.
        /// </summary>
        private static CultureInfo cultureInfo;

        public static IEnumerable<string> GetPositivePatterns(NumberFormatInfo numberFormat)
        {
            foreach (var pattern in POSITIVE_PATTERNS)
            {
                // Sample 1.10 at one decimal, e.g. "$1.1" for pattern 0 with symbol "$" and a dot
                // separator taken from numberFormat.
                yield return string.Format(numberFormat, pattern, numberFormat.CurrencySymbol, 1.10);
            }
        }

        public static IEnumerable<string> GetNegativePatterns(NumberFormatInfo numberFormat)
        {
            foreach (var pattern in NEGATIVE_PATTERNS)
            {
                yield return string.Format(numberFormat, pattern, numberFormat.CurrencySymbol, 1.10);
            }
        }

        /// <summary>
        /// Zero counts as positive. Negatives are written from their absolute value because the
        /// negative layout adds the minus sign or brackets itself, e.g. -12.5 with pattern 1 and
        /// two digits gives "-{0}{1:N2}", which prints "-€12.50" for symbol "€" and a dot
        /// separator.
        /// </summary>
        public static string Format(decimal value)
        {
            if (value >= 0)
            {
                return string.Format(NumberFormat, GetPositivePattern(NumberFormat), NumberFormat.CurrencySymbol, value);
            }

            return string.Format(NumberFormat, GetNegativePattern(NumberFormat), NumberFormat.CurrencySymbol, Math.Abs(value));
        }

        /// <summary>
        /// An amount of the shop's currency in the second currency: one unit of the second
        /// currency costs Rate of the shop's. Nothing while dual currency is off, when the sale
        /// screen's hidden total still asks and the locale may not be set.
        /// </summary>
        public static string FormatInSecondCurrency(decimal amount)
        {
            // Example: amount 100 at Rate 4 gives Format(25); the decimal division throws if Rate
            // is 0.
            return Configuration<Config>.Instance.IsEnabled ? Format(amount / Configuration<Config>.Instance.Rate) : null;
        }

        private static string GetPositivePattern(NumberFormatInfo numberFormat)
        {
            switch (numberFormat.CurrencyPositivePattern)
            {
                case 0:
                    // The doubled braces come out as single ones, so two decimal digits give
                    // "{0}{1:N2}", which Format then fills.
                    return string.Format("{{0}}{{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 1:
                    return string.Format("{{1:N{0}}}{{0}}", numberFormat.CurrencyDecimalDigits);
                case 2:
                    return string.Format("{{0}} {{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 3:
                // Patterns 3, 4 and any other number all give amount, space, symbol.
                case 4:
                default:
                    return string.Format("{{1:N{0}}} {{0}}", numberFormat.CurrencyDecimalDigits);
            }
        }

        private static string GetNegativePattern(NumberFormatInfo numberFormat)
        {
            switch (numberFormat.CurrencyNegativePattern)
            {
                case 0:
                    return string.Format("({{0}}{{1:N{0}}})", numberFormat.CurrencyDecimalDigits);
                case 1:
                    return string.Format("-{{0}}{{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 2:
                    return string.Format("{{0}}-{{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 3:
                    return string.Format("{{0}}{{1:N{0}}}-", numberFormat.CurrencyDecimalDigits);
                case 4:
                    return string.Format("({{1:N{0}}}{{0}})", numberFormat.CurrencyDecimalDigits);
                case 5:
                    return string.Format("-{{1:N{0}}}{{0}}", numberFormat.CurrencyDecimalDigits);
                case 6:
                    return string.Format("{{1:N{0}}}-{{0}}", numberFormat.CurrencyDecimalDigits);
                case 7:
                    return string.Format("{{1:N{0}}}{{0}}-", numberFormat.CurrencyDecimalDigits);
                case 8:
                // Pattern 8 and any number outside 0 to 15 give minus, amount, space, symbol; the
                // cases after default still match their own values, because a switch selects by
                // value.
                default:
                    return string.Format("-{{1:N{0}}} {{0}}", numberFormat.CurrencyDecimalDigits);
                case 9:
                    return string.Format("-{{0}} {{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 10:
                    return string.Format("{{1:N{0}}} {{0}}-", numberFormat.CurrencyDecimalDigits);
                case 11:
                    return string.Format("{{0}} {{1:N{0}}}-", numberFormat.CurrencyDecimalDigits);
                case 12:
                    return string.Format("{{0}} -{{1:N{0}}}", numberFormat.CurrencyDecimalDigits);
                case 13:
                    return string.Format("{{1:N{0}}}- {{0}}", numberFormat.CurrencyDecimalDigits);
                case 14:
                    return string.Format("({{0}} {{1:N{0}}})", numberFormat.CurrencyDecimalDigits);
                case 15:
                    return string.Format("({{1:N{0}}} {{0}})", numberFormat.CurrencyDecimalDigits);
            }
        }

        /// <summary>
        /// Builds the culture on the first read, then returns the cached culture's number format
        /// until ClearCurrencyFormat resets it.
        /// </summary>
        internal static NumberFormatInfo NumberFormat
        {
            get
            {
                if (cultureInfo == null)
                {
                    CreateCultureInfo();
                }

                return cultureInfo.NumberFormat;
            }
        }

        private static void CreateCultureInfo()
        {
            // The constructor throws if Locale is null. The culture it returns is writable, which
            // the assignments below depend on.
            cultureInfo = new CultureInfo(Configuration<Config>.Instance.Locale);

            cultureInfo.NumberFormat.CurrencySymbol = Configuration<Config>.Instance.CurrencySymbol;
            // Separators follow the application's current culture, not Locale, so both currencies
            // print with the same separators.
            cultureInfo.NumberFormat.CurrencyDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            cultureInfo.NumberFormat.CurrencyGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator;
            // Format writes the amount with N, which reads the number separators.
            cultureInfo.NumberFormat.NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            cultureInfo.NumberFormat.NumberGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator;
            // NumberFormatInfo throws on values outside 0 to 16 for negative and 0 to 3 for
            // positive; a negative 16 is accepted here and then falls to the default layout in
            // GetNegativePattern.
            cultureInfo.NumberFormat.CurrencyNegativePattern = Configuration<Config>.Instance.NegativePattern;
            cultureInfo.NumberFormat.CurrencyPositivePattern = Configuration<Config>.Instance.PositivePattern;
            // The same digit count that GetCurrencyFormat gives the receipt.
            cultureInfo.NumberFormat.CurrencyDecimalDigits = FormatProviderResolver.GetInstance().NumberOfDecimalPlacesDisplay;
        }

        internal static void ClearCurrencyFormat()
        {
            // The module calls this on settings changes, so the next read rebuilds the culture
            // from the new configuration.
            cultureInfo = null;
        }
    }
}
