using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.ResetPassword
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : BrinevexPage
    {
        private ResetPasswordViewModel ViewModel => DataContext as ResetPasswordViewModel;

        public Password()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so both boxes are copied to the view model on each change.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = passwordBox.Password;
            ViewModel.PasswordConfirmation = confirmationBox.Password;
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            ViewModel.OnContinue("Back");
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.OnAbort();
        }
    }
}
