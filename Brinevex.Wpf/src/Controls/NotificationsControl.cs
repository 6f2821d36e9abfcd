using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Lists notifications, each in a <see cref="NotificationItem"/>; closing one raises ItemClosed
    /// with the item as OriginalSource. Removing it from the source is up to the owner.
    /// </summary>
    public class NotificationsControl : ItemsControl
    {
        public static readonly RoutedEvent ItemClosedEvent = EventManager.RegisterRoutedEvent("ItemClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotificationsControl));

        public event RoutedEventHandler ItemClosed { add { AddHandler(ItemClosedEvent, value); } remove { RemoveHandler(ItemClosedEvent, value); } }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NotificationItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is NotificationItem;
        }
    }
}
