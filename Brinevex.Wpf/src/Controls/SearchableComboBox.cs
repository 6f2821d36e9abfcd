using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Editable combo box that reports the typed text through SearchTextChanged, so the owner can
    /// refill its items.
    /// </summary>
    public class SearchableComboBox : ComboBox
    {
        public SearchableComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        public event EventHandler<SearchTextChangedEventArgs> SearchTextChanged;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text set by choosing an item is not a search.
            if (SelectedItem != null && Text == GetItemText(SelectedItem))
                return;

            if (IsKeyboardFocusWithin)
                IsDropDownOpen = true;

            SearchTextChanged?.Invoke(this, new SearchTextChangedEventArgs(Text));
        }

        private string GetItemText(object item)
        {
            return string.IsNullOrEmpty(DisplayMemberPath) ? item.ToString() : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }
    }
}
