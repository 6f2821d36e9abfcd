/*
 * Adds a receipt action to the receipt print dialog. Running it either moves the current workflow
 * task along its "Receipt" transition or, when no fiscal printer is usable, shows a dialog saying
 * the receipt printer is not configured. The icon geometry is parsed and frozen once and shared by
 * all instances.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print.Views.Dialogs;
using System.Windows.Media;

namespace Brinevex.Pos.Print
{
    [Region("ReceiptPrintDialog")]
    [Plugin]
    public class PrintDialogActionReceiptPlugin : IReceiptDialogActionPlugin
    {
        public string DisplayName => TranslationService.GetTranslation("Order.Print.Dialog.Receipt");

        public int DisplayIndex => -100;

        private static readonly Geometry _icon;
        static PrintDialogActionReceiptPlugin()
        {
            _icon = Geometry.Parse("M3,22L4.5,20.5L6,22L7.5,20.5L9,22L10.5,20.5L12,22L13.5,20.5L15,22L16.5,20.5L18,22L19.5,20.5L21,22V2L19.5,3.5L18,2L16.5,3.5L15,2L13.5,3.5L12,2L10.5,3.5L9,2L7.5,3.5L6,2L4.5,3.5L3,2M18,9H6V7H18M18,13H6V11H18M18,17H6V15H18V17Z");
            _icon.Freeze();
        }
       
        public Geometry Icon => _icon;

        public string SecurityKey { get; }

        public bool IsEnabled => true;

        public void Initialize()
        {
            var fiscalPrinter = BrinevexContainer.Resolve<IFiscalPrinterService>();
            // The null-conditional comparison against true treats both a missing fiscal printer
            // service and a disabled printer as not configured.
            if (fiscalPrinter?.IsPrinterEnabled != true)
            {
                // receipt printer is not configured, show info dialog
                var dialogService = BrinevexContainer.Resolve<IDialogService>();

                dialogService.ShowDialog(new ReceiptPrinterNotConfiguredDialog());
            }
            else
            {
                // Hands control back to the workflow by choosing the transition named "Receipt" on
                // its current task.
                BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition("Receipt");
            }
        }
    }
}
