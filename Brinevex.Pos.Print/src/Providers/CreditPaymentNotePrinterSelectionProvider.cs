/*
 * Selection provider for credit payment note printing. Its Key equals
 * Constants.CREDIT_PAYMENT_NOTE_PRINTER_KEY, and both labels are translated through
 * TranslationService on each read.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Print;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Providers
{
    public class CreditPaymentNotePrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string OperationName => TranslationService.GetTranslation("Settings.Print.Printers.CreditPayments.Operation");

        public override string DisplayName => TranslationService.GetTranslation("Settings.Print.Printers.CreditPayments");

        public override string Key => "CreditPaymentNote";
    }
}
