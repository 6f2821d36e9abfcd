using Brinevex.Modularity;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    /// <summary>
    /// The main screen's menu, shared by the touch and keyboard layouts: the plugins of the
    /// "FlyoutTop" region, the screen's own ways out, then the plugins of the "Flyout" region.
    /// </summary>
    public partial class MainMenu : UserControl
    {
        public MainMenu()
        {
            InitializeComponent();
        }

        private void OnPluginSelected(object sender, RoutedEventArgs e)
        {
            ((IPluggable)((FrameworkElement)sender).DataContext).Initialize();
        }
    }
}
