using System;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Carries the item picked in a <see cref="LiveSearchTextBox"/>.
    /// </summary>
    public class LiveSearchItemSelectedEventArgs : EventArgs
    {
        public LiveSearchItemSelectedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
