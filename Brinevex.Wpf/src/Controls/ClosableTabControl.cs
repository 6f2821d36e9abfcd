using System;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Tab control whose <see cref="ClosableTabItem"/>s can be closed; ItemClosing may veto it.
    /// </summary>
    public class ClosableTabControl : TabControl
    {
        public event EventHandler<ClosableItemEventArgs> ItemClosing;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ClosableTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ClosableTabItem;
        }

        /// <summary>
        /// Removes the item unless an ItemClosing handler cancels; returns whether it was removed.
        /// </summary>
        internal bool CloseItem(ClosableTabItem item)
        {
            var args = new ClosableItemEventArgs(item);
            ItemClosing?.Invoke(this, args);

            if (args.Cancel)
                return false;

            var data = ItemContainerGenerator.ItemFromContainer(item);
            Items.Remove(data == DependencyProperty.UnsetValue ? item : data);

            return true;
        }
    }
}
