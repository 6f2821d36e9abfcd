using System.Linq;
using System.Windows;
using Brinevex.Wpf.Toolkit;

namespace Brinevex.Pos.Common.Extensions
{
    /// <summary>
    /// Helpers for elements of a view.
    /// </summary>
    public static class UIElementExtensions
    {
        /// <summary>
        /// Removes the element's command and input bindings, so an unloaded view holds no handlers.
        /// </summary>
        public static void ClearCommandAndInputBindings(this UIElement element)
        {
            element.CommandBindings.Clear();
            element.InputBindings.Clear();
        }

        /// <summary>
        /// First descendant of type T in the visual tree; null when none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return parent.FindVisualChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// True when the element or one of its descendants shows a validation error, such as a
        /// value its binding could not convert.
        /// </summary>
        public static bool HasValidationErrors(this DependencyObject element)
        {
            return System.Windows.Controls.Validation.GetHasError(element) || element.FindVisualChildren<DependencyObject>().Any(System.Windows.Controls.Validation.GetHasError);
        }
    }
}
