/*
 * Supplies the estimate printer choice to the base provider: the fixed key under which the saved
 * selection is looked up, plus translated display and operation names.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.Print.Common.Providers
{
    public class EstimatePrinterSelectionProvider : PrinterSelectionProviderBase
    {
        public override string DisplayName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.Estimate");
            }
        }
        public override string Key
        {
            get
            {
                // Initialize looks up the saved printer selection by this key.
                return "Estimate";
            }
        }
        public override string OperationName
        {
            get
            {
                return TranslationService.GetTranslation("Settings.Print.Printers.Estimate.Operation");
            }
        }
    }
}
