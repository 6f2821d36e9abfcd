using System.Windows.Controls;

namespace Brinevex.Pos.Print.Stations.Management.Views.Partials
{
    public partial class StationItemsControl : UserControl
    {
        public StationItemsControl()
        {
            // Builds the ItemsControl declared in XAML; no items are supplied from code.
            InitializeComponent();
        }
    }
}
