/*
 * Shows a modal license-expiration notice with no backdrop. Once loaded, it moves keyboard focus
 * to the OK button, and continuing sets a true dialog result.
 */
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;

namespace Brinevex.Networking.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseExpirationDialog.xaml
    /// </summary>
    public partial class LicenseExpirationDialog : ModalDialog
    {
        public LicenseExpirationDialog()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribing first means the focus is set only on the first load, even if the
            // dialog is loaded again later.
            Loaded -= OnLoaded;

            // Focus is deferred at Background priority so it runs after pending higher-priority
            // dispatcher work such as layout, when the button can accept focus.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnOk.Focus();

                System.Windows.Input.Keyboard.Focus(btnOk);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public override bool AllowBackdrop
        {
            get
            {
                return false;
            }
        }

        private void OnContinue(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
