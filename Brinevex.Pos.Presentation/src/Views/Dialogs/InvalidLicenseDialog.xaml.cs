/*
 * Modal dialog that shows a license error: it binds its own content to itself so the markup can
 * read Error, and closes when OnClose runs.
 */
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for InvalidLicenseDialog.xaml
    /// </summary>
    [MapType(typeof(IInvalidLicenseDialog))]
    public partial class InvalidLicenseDialog : ModalDialog, IInvalidLicenseDialog
    {
        public override bool AllowBackdrop => false;

        /// <summary>
        /// A plain property with no change notification, so a value set after the bindings have
        /// read it may not appear.
        /// </summary>
        public string Error { get; set; }

        public InvalidLicenseDialog()
        {
            // Content exists only after this call, so setting its DataContext must follow it.
            InitializeComponent();

            ((FrameworkElement)this.Content).DataContext = this;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
