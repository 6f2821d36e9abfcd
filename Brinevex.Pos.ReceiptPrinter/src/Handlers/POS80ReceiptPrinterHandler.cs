/*
 * Ties the POS80 printer type to the inherited base-class receipt handling, changing only the
 * paper width value, which it sets to 80.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    public class POS80ReceiptPrinterHandler : ReceiptTemplatePrinterHandlerBase
    {
        public override PosPrinterType PrinterType => PosPrinterType.POS80;

        protected override float PaperWidth => 80;
    }
}
