using Brinevex.Pos.Presentation.Views.Dialogs;
using System.Windows;

namespace Brinevex.Pos.Print.Views.Dialogs
{
    /// <summary>
    /// Tells that no receipt printer is set up, so the receipt cannot be printed.
    /// </summary>
    public partial class ReceiptPrinterNotConfiguredDialog : ModalDialog
    {
        public override bool AllowBackdrop => true;

        public ReceiptPrinterNotConfiguredDialog()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
