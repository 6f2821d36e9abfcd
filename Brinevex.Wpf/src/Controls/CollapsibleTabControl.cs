using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Tab control used for the main sections of a screen.
    /// </summary>
    public class CollapsibleTabControl : TabControl
    {
    }
}
