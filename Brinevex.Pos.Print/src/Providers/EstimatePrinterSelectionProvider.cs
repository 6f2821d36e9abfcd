/*
 * Selection provider for estimate printing. Its Key equals Constants.ESTIMATE_PRINTER_KEY, and
 * both labels are translated through TranslationService on each read.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Print;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Providers
{
    public class EstimatePrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string OperationName => TranslationService.GetTranslation("Settings.Print.Printers.Estimate.Operation");

        public override string DisplayName => TranslationService.GetTranslation("Settings.Print.Printers.Estimate");

        public override string Key => "Estimate";
    }
}
