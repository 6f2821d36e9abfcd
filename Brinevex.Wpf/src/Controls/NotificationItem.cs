/*
 * Container for one notification. Its template close button raises NotificationsControl's bubbling
 * ItemClosed event from this item, so the list's owner can remove the notification.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// One notification of a <see cref="NotificationsControl"/>, with a close button.
    /// </summary>
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    public class NotificationItem : ContentControl
    {
        static NotificationItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationItem), new FrameworkPropertyMetadata(typeof(NotificationItem)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no PART_Close button, the item cannot raise ItemClosed.
            if (GetTemplateChild("PART_Close") is Button close)
                close.Click += (s, e) => RaiseEvent(new RoutedEventArgs(NotificationsControl.ItemClosedEvent, this));
        }
    }
}
