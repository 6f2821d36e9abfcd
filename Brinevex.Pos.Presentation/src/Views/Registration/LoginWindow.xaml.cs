/*
 * Hosts the login window, disposes its view model once the window closes, and lets a close action
 * return true from ShowDialog.
 */
using System;
using System.Windows;

using Brinevex.Pos.ViewModels.Registration;

using Brinevex.Pos.ViewModels;


namespace Brinevex.Pos.Presentation.Views.Registration
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();

            Closed += OnClosed;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ViewModel?.Dispose();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes a ShowDialog call return true.
            DialogResult = true;
            Close();
        }
    }
}
