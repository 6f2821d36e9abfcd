/*
 * Supplies format strings to XAML bindings: the markup extension stores a StringFormatType and
 * returns the matching pattern from GetStringFormat, which code can also call directly. Date
 * patterns come from the current culture. The money and currency formats sit in static fields that
 * any code may replace, and the new value applies to every later lookup.
 */
using System;
using System.Globalization;
using System.Windows.Markup;

namespace Brinevex.Pos.Common.Extensions
{
    /// <summary>
    /// Provides string format based on specified type.
    /// <remarks>Unless specified, MoneyFormat and CurrencyFormat update is required to hold new values.</remarks>
    /// </summary>
    public class StringFormatExtension : MarkupExtension
    {
        private StringFormatType _key;
        private static string _moneyFormatString = "0.00##";
        private static string _currencyFormatString = "C2";

        /// <summary>
        /// Built once when the type initializes, so a later change to the current culture does not
        /// update it; for example, en-US gives "M/d/yyyy h:mm:ss tt".
        /// </summary>
        private static string dateTimePattern = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                   CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);

        private static string dateTimeShortPattern = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                   CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

        public StringFormatExtension()
        {
        }

        public StringFormatExtension(StringFormatType key)
        {
            _key = key;
        }

        [ConstructorArgument("Type")]
        public StringFormatType Type
        {
            get { return _key; }
            set { _key = value; }
        }

        public static string MoneyFormat
        {
            get { return _moneyFormatString; }
            set { _moneyFormatString = value; }
        }

        public static string CurrencyFormat
        {
            get { return _currencyFormatString; }
            set { _currencyFormatString = value; }
        }

        /// <summary>
        /// Ignores the service provider and returns the format for the stored type, so an unset
        /// Type (Default) yields an empty string.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetStringFormat(_key);
        }

        public static string GetStringFormat(StringFormatType type)
        {
            switch (type)
            {
                case StringFormatType.Date:
                    return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                case StringFormatType.LongDate:
                    return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                case StringFormatType.DateTime:
                    return dateTimePattern;
                case StringFormatType.DateTimeShort:
                    return dateTimeShortPattern;
                case StringFormatType.Time:
                    return "HH:mm:ss";
                case StringFormatType.Percent:
                    // A composite format that appends a literal percent sign without scaling, so
                    // 12.5 shows as "12.50%".
                    return "{0:0.00}%";
                case StringFormatType.StripZeros:
                    return "0.##########";
                case StringFormatType.Quantity:
                    // Keeps at least four decimals and up to ten, so 2 shows as "2.0000".
                    return "0.0000######";
                case StringFormatType.Frames:
                    return "HH:mm:ss:ff";
                case StringFormatType.Integer:
                    return "N0";
                case StringFormatType.Money:
                    return MoneyFormat;
                case StringFormatType.Currency:
                    return CurrencyFormat;
                // Default, Boolean and any unlisted value fall through to an empty string.
                default:
                    return string.Empty;
            }
        }
    }
}
