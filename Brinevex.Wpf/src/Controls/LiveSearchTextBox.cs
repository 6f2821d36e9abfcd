using System;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Search box whose drop-down lists its ItemsSource as the user types; picking an entry raises
    /// ItemSelected and clears the box for the next search.
    /// </summary>
    public class LiveSearchTextBox : ComboBox
    {
        public LiveSearchTextBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
        }

        public event EventHandler<LiveSearchItemSelectedEventArgs> ItemSelected;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (SelectedItem == null)
                return;

            ItemSelected?.Invoke(this, new LiveSearchItemSelectedEventArgs(SelectedItem));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedItem = null;
                Text = string.Empty;
            }));
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (IsKeyboardFocusWithin && HasItems)
                IsDropDownOpen = true;
        }
    }
}
