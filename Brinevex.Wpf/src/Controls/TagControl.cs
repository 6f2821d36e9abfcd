using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Shows its items as tags.
    /// </summary>
    public class TagControl : ItemsControl
    {
    }
}
