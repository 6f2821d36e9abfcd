/*
 * Turns shortcut text such as "Ctrl+Shift+S" into a WPF KeyGesture: the non-modifier part becomes
 * the key, and the parts matching CTRL, SHIFT or ALT in any letter case become the modifiers.
 */
using System.Linq;
using System.Windows.Input;

namespace Brinevex.Modularity.Infrastructure
{
    public static class MenuItemHelper
    {
        private static string[] modifiers = new[] { "CTRL", "SHIFT", "ALT" };

        private static Key GetKeyFromString(string input)
        {
            // The key is the first part, separated by '+', '-', ' ' or '.', that is not a modifier. If there is none,
            // the gesture uses Key.None.
            var key = input.Split(new[] { '+', '-', ' ', '.' }, System.StringSplitOptions.RemoveEmptyEntries).Where(x => !modifiers.Contains(x.ToUpper())).FirstOrDefault();

            if (!string.IsNullOrEmpty(key))
            {
                return (Key)new KeyConverter().ConvertFromString(key);
            }

            return Key.None;
        }

        public static KeyGesture GetKeyGuesture(string shortcutKey)
        {
            if (string.IsNullOrEmpty(shortcutKey))
            {
                return null;
            }

            var key = GetKeyFromString(shortcutKey);           
            // Modifiers are rejoined with '+' for ModifierKeysConverter, so "Ctrl-Shift S" gives
            // key S with "Ctrl+Shift"; empty pieces from doubled separators match nothing and drop
            // out.
            var modifiersStr = string.Join("+", shortcutKey.Split('+', '-', ' ', '.').Where(x => modifiers.Contains(x.ToUpper())));

            if (!string.IsNullOrEmpty(modifiersStr))
            {
                return new KeyGesture(key, (ModifierKeys)new ModifierKeysConverter().ConvertFromString(modifiersStr));
            }

            return new KeyGesture(key);
        }
    }
}
