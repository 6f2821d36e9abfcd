using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Text box of the toolkit's look.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
    }
}
