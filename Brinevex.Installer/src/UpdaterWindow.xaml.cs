using System.ComponentModel;
using System.Windows;
using Brinevex.Installer.ViewModels;

namespace Brinevex.Installer
{
    /// <summary>
    /// Downloads and installs the updates that the update source offers for the listed modules.
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        private UpdaterWindowViewModel ViewModel => DataContext as UpdaterWindowViewModel;

        public UpdaterWindow()
        {
            InitializeComponent();
        }

        private void OnUpdate(object sender, RoutedEventArgs e)
        {
            ViewModel.RunDownload();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            ViewModel.OnClose();
        }
    }
}
