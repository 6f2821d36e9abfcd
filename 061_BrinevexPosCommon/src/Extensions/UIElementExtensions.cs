using System.Windows;
using System.Windows.Media;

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
        /// First descendant of type T in the visual tree, searched breadth-first; null when none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(parent);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);

                    if (child is T found)
                    {
                        return found;
                    }

                    queue.Enqueue(child);
                }
            }

            return null;
        }
    }
}
