/*
 * Extends the WPF Key enum with a digit test that accepts both the top-row keys and the numeric
 * keypad keys.
 */
using System.Windows.Input;

namespace Brinevex.Pos.Common.Helpers
{
    public static class KeyboardHelper
    {
        public static bool IsDigit(this Key key)
        {
            // Alphanumeric and Numeric
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }
    }
}
