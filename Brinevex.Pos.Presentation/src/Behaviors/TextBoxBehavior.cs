/*
 * Registers two attached properties that any element can carry as keyboard hints, with typed
 * static getters and setters so XAML and the main window can read and write them without casting.
 */
using System.Windows;

namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Per-text-box keyboard settings that the main window reads when a text box gets focus:
    /// ForceVirtualKeyboard (null follows the global setting) and ShowNumericKeyboard.
    /// </summary>
    public static class TextBoxBehavior
    {
        public static readonly DependencyProperty ForceVirtualKeyboardProperty =
            DependencyProperty.RegisterAttached("ForceVirtualKeyboard", typeof(bool?), typeof(TextBoxBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowNumericKeyboardProperty =
            DependencyProperty.RegisterAttached("ShowNumericKeyboard", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(false));

        /// <summary>
        /// A null element yields null, the same as an unset property, so a caller with no element
        /// follows the global setting.
        /// </summary>
        public static bool? GetForceVirtualKeyboard(DependencyObject element) => (bool?)element?.GetValue(ForceVirtualKeyboardProperty);

        public static void SetForceVirtualKeyboard(DependencyObject element, bool? value) => element.SetValue(ForceVirtualKeyboardProperty, value);

        /// <summary>
        /// A null element reads as false, matching the property's registered default.
        /// </summary>
        public static bool GetShowNumericKeyboard(DependencyObject element) => element != null && (bool)element.GetValue(ShowNumericKeyboardProperty);

        public static void SetShowNumericKeyboard(DependencyObject element, bool value) => element.SetValue(ShowNumericKeyboardProperty, value);
    }
}
