/*
 * Shows a modal dialog with a translated licence-expired message, which can't be dismissed through
 * the backdrop. The button closes it with a true result, and the toggle stores the hide choice in
 * the configuration.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;

namespace Brinevex.Pos.Print.Stations.Views.Dialogs
{
    /// <summary>
    /// Tells that the print stations licence has expired; the switch stops the message from being
    /// shown again.
    /// </summary>
    public partial class LicenseExpirationDialog : ModalDialog
    {
        public LicenseExpirationDialog()
        {
            InitializeComponent();

            tbMessage.Text = TranslationService.GetTranslation("LicenseExpiredMessage");
        }

        public override bool AllowBackdrop => false;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void HideMessageChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so an indeterminate state counts as false; the configuration
            // is saved on each toggle.
            Configuration<Config>.Instance.HideLicenseErrorMessage = ((ToggleButton)sender).IsChecked == true;

            Configuration<Config>.Instance.Save();
        }
    }
}
