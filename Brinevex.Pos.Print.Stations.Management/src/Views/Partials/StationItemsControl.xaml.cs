using Brinevex.Pos.Print.Stations.Management.ViewModels;
using Brinevex.Pos.Print.Stations.Models;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Print.Stations.Management.Views.Partials
{
    /// <summary>
    /// Lists the print stations of the tab's view model, each with a check box that puts it in or
    /// out of the view model's Items.
    /// </summary>
    public partial class StationItemsControl : UserControl
    {
        public StationItemsControl()
        {
            InitializeComponent();
        }

        private AssignablePrintStationsViewModelBase ViewModel => (AssignablePrintStationsViewModelBase)DataContext;

        private void OnCheckBoxLoaded(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            checkBox.IsChecked = ViewModel.IsAssigned((PrintStation)checkBox.DataContext);
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            ViewModel.Assign((PrintStation)checkBox.DataContext, checkBox.IsChecked == true);
        }
    }
}
