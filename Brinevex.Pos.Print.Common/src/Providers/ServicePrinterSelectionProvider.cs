/*
 * Supplies the service printer choice to the base provider: the fixed lookup key and translated
 * display and operation names.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.Print.Common.Providers
{
    public class ServicePrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string DisplayName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.Service");
            }
        }
        public override string Key
        {
            get
            {
                // Initialize looks up the saved printer selection by this key.
                return "Service";
            }
        }
        public override string OperationName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.Service.Operation");
            }
        }
    }
}
