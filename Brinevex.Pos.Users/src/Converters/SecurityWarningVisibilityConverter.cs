/*
 * Shows a warning only when a multi-binding supplies exactly three values, the first is boolean
 * true, and the second, converted to double, is below the third. For example, true, 3, 5 gives
 * Visible and true, 5, 5 gives Collapsed. Any other input collapses it, and converting back is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Brinevex.Pos.Users.Converters
{
    public class SecurityWarningVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Length == 3)
            {
                // A non-bool first value hides the warning.
                if (!(value[0] is bool) || (bool)value[0] == false)
                {
                    return Visibility.Collapsed;
                }
                // USER < ASSIGNED
                else if (System.Convert.ToDouble(value[1]) < System.Convert.ToDouble(value[2]))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
