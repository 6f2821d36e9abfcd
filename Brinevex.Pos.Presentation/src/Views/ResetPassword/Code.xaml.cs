/*
 * Code-entry step of the password reset flow. Its Back button asks the shared
 * ResetPasswordViewModel to continue with "Back", and its Cancel button aborts the whole flow.
 */
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.ResetPassword
{
    /// <summary>
    /// Interaction logic for Code.xaml
    /// </summary>
    public partial class Code : BrinevexPage
    {
        /// <summary>
        /// Read on each use from the DataContext set by the flow; it is null when the DataContext
        /// is not a ResetPasswordViewModel.
        /// </summary>
        private ResetPasswordViewModel ViewModel => DataContext as ResetPasswordViewModel;

        public Code()
        {
            InitializeComponent();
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
