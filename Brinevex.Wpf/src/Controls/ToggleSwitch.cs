using System.Windows.Controls.Primitives;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// On/off switch.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
    }
}
