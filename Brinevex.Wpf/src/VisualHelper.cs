using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brinevex.Wpf.Toolkit
{
    /// <summary>
    /// Searches of the visual tree.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T, or null.
        /// </summary>
        public static T GetNearestContainer<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = GetParent(element);
            }

            return element as T;
        }

        /// <summary>
        /// The nearest ancestor of type T, not the element itself, or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            return element == null ? null : GetNearestContainer<T>(GetParent(element));
        }

        /// <summary>
        /// All descendants of type T, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T match)
                    yield return match;

                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// The first descendant of type T with the given name, or null.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            foreach (var child in FindVisualChildren<T>(parent))
            {
                if (child.Name == name)
                    return child;
            }

            return null;
        }

        /// <summary>
        /// The data item of type T under the given point of the items control, or null.
        /// </summary>
        public static T GetItemAtLocation<T>(ItemsControl itemsControl, Point location) where T : class
        {
            var element = itemsControl.InputHitTest(location) as DependencyObject;

            while (element != null && element != itemsControl)
            {
                if (element is FrameworkElement fe && fe.DataContext is T item)
                    return item;

                element = GetParent(element);
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
