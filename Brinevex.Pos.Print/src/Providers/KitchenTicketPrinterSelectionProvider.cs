/*
 * Selection provider for kitchen ticket printing. Its Key equals
 * Constants.KITCHEN_TICKET_PRINTER_KEY, and both labels are translated through TranslationService
 * on each read.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Print;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Providers
{
    public class KitchenTicketPrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string OperationName => TranslationService.GetTranslation("Settings.Print.Printers.KitchenTicket.Operation");

        public override string DisplayName => TranslationService.GetTranslation("Settings.Print.Printers.KitchenTicket");

        public override string Key => "KitchenTicket";
    }
}
