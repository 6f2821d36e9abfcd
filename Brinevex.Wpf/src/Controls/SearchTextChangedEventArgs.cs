using System;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Carries the text typed into a <see cref="SearchableComboBox"/>.
    /// </summary>
    public class SearchTextChangedEventArgs : EventArgs
    {
        public SearchTextChangedEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
