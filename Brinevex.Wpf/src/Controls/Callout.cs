using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Box that calls out a message beside other content.
    /// </summary>
    public class Callout : ContentControl
    {
    }
}
