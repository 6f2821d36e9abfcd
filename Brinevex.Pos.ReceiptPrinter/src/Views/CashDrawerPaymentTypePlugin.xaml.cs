/*
 * Hosts a XAML-defined user control tagged as a plugin for the "PaymentType" region; construction
 * loads its markup and Initialize does nothing.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using System.Windows.Controls;

namespace Brinevex.Pos.ReceiptPrinter.Views {
    [Plugin]
    [Region("PaymentType")]
    public partial class CashDrawerPaymentTypePlugin : UserControl, IPlugin {
        public CashDrawerPaymentTypePlugin() {
            InitializeComponent();
        }

        public void Initialize() {

        }
    }
}
