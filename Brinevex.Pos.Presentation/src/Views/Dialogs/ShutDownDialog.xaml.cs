/*
 * Fills the message and both buttons with translated text when constructed; the shutdown handler
 * ends the dialog and then asks the application to shut down.
 */
using Brinevex.Common.Text;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Asks before the program closes; shutting down ends the application.
    /// </summary>
    public partial class ShutDownDialog : ModalDialog
    {
        public override bool AllowBackdrop => true;

        public ShutDownDialog()
        {
            InitializeComponent();

            message.Text = TranslationService.GetTranslation("Application.ShutDown.Confirmation");
            shutDownButton.Content = TranslationService.GetTranslation("Application.ShutDown");
            cancelButton.Content = TranslationService.GetTranslation("Cancel");
        }

        private void OnShutDown(object sender, RoutedEventArgs e)
        {
            // Close ends the dialog's dispatcher frame without setting a result, so ShowDialog
            // returns whatever DialogResult already held.
            Close();
            Application.Current.Shutdown();
        }
    }
}
