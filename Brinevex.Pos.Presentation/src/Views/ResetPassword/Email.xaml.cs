/*
 * Email step of the password reset flow. Its only code-behind action is Cancel, which aborts the
 * flow through the ResetPasswordViewModel found in the DataContext.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.ResetPassword
{
    /// <summary>
    /// Interaction logic for Email.xaml
    /// </summary>
    public partial class Email : BrinevexPage
    {
        private ResetPasswordViewModel ViewModel => DataContext as ResetPasswordViewModel;

        public Email()
        {
            InitializeComponent();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.OnAbort();
        }
    }
}
