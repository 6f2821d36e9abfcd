/*
 * Inherits the POS80 handler's paper width of 80 unchanged, but reports the POS80Rtl printer type
 * and turns the right-to-left flag on.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    public class POS80RtlReceiptPrinterHandler : POS80ReceiptPrinterHandler
    {
        public override PosPrinterType PrinterType => PosPrinterType.POS80Rtl;

        protected override bool IsRightToLeft => true;
    }
}
