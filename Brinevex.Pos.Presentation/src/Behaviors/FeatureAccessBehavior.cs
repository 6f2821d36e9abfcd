/*
 * Adds a FeatureName attached property to any FrameworkElement. When a non-null name is set and
 * FeatureAccessChecker reports that feature as disabled, the element is removed from a Panel
 * parent, or else disabled and collapsed. The check is made once, whenever the property value
 * changes.
 */
using Brinevex.FeatureAccessManagement;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Removes or hides elements whose feature is not enabled by <see cref="FeatureAccessChecker"/>.
    /// </summary>
    public static class FeatureAccessBehavior
    {
        public static readonly DependencyProperty FeatureNameProperty =
           DependencyProperty.RegisterAttached("FeatureName", typeof(string), typeof(FeatureAccessBehavior),
           new UIPropertyMetadata(null, OnFeatureNameChanged));

        public static string GetFeatureName(FrameworkElement el)
        {
            return (string)el.GetValue(FeatureNameProperty);
        }

        public static void SetFeatureName(FrameworkElement el, string value)
        {
            el.SetValue(FeatureNameProperty, value);
        }

        private static void OnFeatureNameChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to a non-FrameworkElement is ignored.
            if (!(depObj is FrameworkElement))
            {
                return;
            }

            var button = (FrameworkElement)depObj;

            // A null name means no feature is required, so the element is left as it is.
            if (e.NewValue == null)
            {
                return;
            }

            if (!FeatureAccessChecker.IsEnabled((String)e.NewValue))
            {
                // A Panel parent lets the element be dropped from its Children outright.
                if (button.Parent is Panel)
                {
                    (button.Parent as Panel).Children.Remove(button);
                }
                else
                {
                    // Without a Panel parent the element stays in the tree; it cannot be used and,
                    // being collapsed, takes no layout space.
                    button.IsEnabled = false;
                    button.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
