using System;
using System.Globalization;
using System.Windows.Data;

namespace Brinevex.Pos.DualCurrency
{
    /// <summary>
    /// Shows an amount of the shop's currency in the second currency.
    /// </summary>
    public class SecondCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal amount ? CurrencyFormatter.FormatInSecondCurrency(amount) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
