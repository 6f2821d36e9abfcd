/*
 * Selection provider for service printing. Its Key equals Constants.SERVICE_PRINTER_KEY, and both
 * labels are translated through TranslationService on each read.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Print;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Providers
{
    public class ServicePrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string OperationName => TranslationService.GetTranslation("Settings.Print.Printers.Service.Operation");

        public override string DisplayName => TranslationService.GetTranslation("Settings.Print.Printers.Service");

        public override string Key => "Service";
    }
}
