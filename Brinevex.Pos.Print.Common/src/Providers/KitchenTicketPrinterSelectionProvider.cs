/*
 * Supplies the kitchen ticket printer choice to the base provider: a fixed lookup key and
 * translated display and operation names.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.Print.Common.Providers
{
    public class KitchenTicketPrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string DisplayName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.KitchenTicket");
            }
        }
        public override string Key
        {
            get
            {
                // Initialize looks up the saved printer selection by this key.
                return "KitchenTicket";
            }
        }
        public override string OperationName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.KitchenTicket.Operation");
            }
        }
    }
}
