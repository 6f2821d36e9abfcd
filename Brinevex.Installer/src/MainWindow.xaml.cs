/*
 * Code-behind for the installer's main window: it sets a new MainViewModel as its data context and
 * passes UI events on to it. Checkbox changes refresh the selection bindings, clicks on a module
 * border toggle that module, links start a process, and buttons open the updates dialog or confirm
 * an uninstall.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Brinevex.Installer.Models;
using Brinevex.Installer.ViewModels;

namespace Brinevex.Installer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Yields null if DataContext is not a MainViewModel; every handler below relies on the
        /// instance set in the constructor.
        /// </summary>
        private MainViewModel ViewModel => DataContext as MainViewModel;

        public MainWindow()
        {
            InitializeComponent();

            DataContext = new MainViewModel();
        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Raised by hand so bindings to the derived selection list and count refresh after a
            // checkbox toggles.
            ViewModel.OnPropertyChanged(nameof(MainViewModel.SelectedModules));
            ViewModel.OnPropertyChanged(nameof(MainViewModel.SelectedModulesCount));
        }

        /// <summary>
        /// Flips IsSelected on the ApplicationModule bound to the clicked Border.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            (((sender as Border).DataContext as ApplicationModule)).IsSelected = !((sender as Border).DataContext as ApplicationModule).IsSelected;
        }

        private void OnNavigateRequest(object sender, RequestNavigateEventArgs e)
        {
            // Setting Handled keeps the Hyperlink from also navigating itself.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void OnUpdates(object sender, RoutedEventArgs e)
        {
            // The dialog is modal, and its update list is fetched once, when it opens.
            new UpdaterWindow { Owner = this, DataContext = new UpdaterWindowViewModel { AvailableUpdates = ViewModel.GetAvailableUpdates() } }.ShowDialog();
        }

        private void OnUninstall(object sender, RoutedEventArgs e)
        {
            var answer = MessageBox.Show($"You are about to uninstall {ViewModel.SelectedModulesCount} plugin(s). You can install them later anytime.\n\nAre you sure you want to continue?", "Confirm uninstall", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            // Any answer other than Yes leaves the modules installed.
            if (answer == MessageBoxResult.Yes)
            {
                ViewModel.Uninstall();
            }
        }
    }
}
