using System.ComponentModel;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Raised before a <see cref="ClosableTabItem"/> closes; setting Cancel keeps it open.
    /// </summary>
    public class ClosableItemEventArgs : CancelEventArgs
    {
        public ClosableItemEventArgs(ClosableTabItem item)
        {
            Item = item;
        }

        public ClosableTabItem Item { get; }
    }
}
