/*
 * Ties the POS58 printer type to the inherited base-class receipt handling, changing only the
 * paper width value, which it sets to 58.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    public class POS58ReceiptPrinterHandler : ReceiptTemplatePrinterHandlerBase
    {
        public override PosPrinterType PrinterType => PosPrinterType.POS58;

        protected override float PaperWidth => 58;
    }
}
