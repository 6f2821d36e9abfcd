/*
 * Shows the translated warning and ends with a result, where OnYes sets DialogResult to true and
 * OnNo sets it to false. The MapType attribute maps the class to the IEmailMissingWarningDialog
 * interface it implements.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System.Windows;

namespace Brinevex.Pos.Users.Views
{
    /// <summary>
    /// Asked before a user who administers the program is saved without an email; true saves.
    /// </summary>
    [MapType(typeof(IEmailMissingWarningDialog))]
    public partial class EmailMissingWarningDialog : ModalDialog, IEmailMissingWarningDialog
    {
        public EmailMissingWarningDialog()
        {
            InitializeComponent();

            message.Text = TranslationService.GetTranslation("Users.User.Warning.EmailMissing");
        }

        public override bool AllowBackdrop => false;

        private void OnYes(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window shown with ShowDialog closes that window.
            DialogResult = true;
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
