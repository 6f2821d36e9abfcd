/*
 * Provides a cash drawer settings panel for the "PrinterSettings" region, with a translated
 * display name and the fixed selection key "ReceiptPrinter". Its test handler publishes the typed
 * command text as a TestPrinterCommandEvent, or shows an error callout when the text is blank.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Print;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.ReceiptPrinter.Views {
    [Plugin]
    [Region("PrinterSettings")]
    public partial class CashDrawerSettings : UserControl, IPrinterSettingsPlugin {
        public CashDrawerSettings() {
            InitializeComponent();
        }

        public string DisplayName {
            get {
                return TranslationService.GetTranslation("ReceiptPrinter.CashDrawer");
            }
        }

        /// <summary>
        /// Never assigned, so it stays 0.
        /// </summary>
        public int DisplayIndex { get; }

        public string RestrictVisibilityToSelectionKey {
            get {
                return "ReceiptPrinter";
            }
        }

        public void Initialize() {
            
        }

        private void OnTestDrawer(object sender, RoutedEventArgs e) {
            if (!string.IsNullOrWhiteSpace(tbCashDrawerCommand.Text)) {
                EventAggregator.Instance.GetEvent<TestPrinterCommandEvent>().Publish(tbCashDrawerCommand.Text);
            }

            // Whitespace-only text counts as blank, so nothing is published and the callout shows.
            calloutError.Visibility = string.IsNullOrWhiteSpace(tbCashDrawerCommand.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
