/*
 * Sends the receipt printer's cash-drawer command after a sale, then always moves the workflow on.
 */
using System.Linq;

namespace Brinevex.Pos.Print.Tasks
{
    public class OpenCashDrawerTask : PrintTask
    {
        public override void Execute()
        {
            var document = Context.GetVariable<Core.Models.Document>("Document");

            if (document != null)
            {
                var receiptPrinter = PrinterFactory.Get("ReceiptPrinter");

                if (receiptPrinter != null
                    && receiptPrinter.Settings.OpenCashDrawer
                    && !string.IsNullOrEmpty(receiptPrinter.Settings.CashDrawerCommand))
                {
                    // Only payments with a non-zero amount on a payment type flagged to open the
                    // drawer count, so a zero-amount cash line leaves the drawer shut.
                    if (document.Payments != null && document.Payments.Any(x => x.Amount != 0 && x.PaymentType.OpenCashDrawer))
                    {
                        // Only a generic text printer can send the raw command; any other printer
                        // kind is skipped silently.
                        if (receiptPrinter is GenericTextPrinter printer)
                        {
                            printer.Execute(receiptPrinter.Settings.CashDrawerCommand);
                        }
                    }
                }
            }

            ChooseTransition();
        }
    }
}
