/*
 * Inherits the POS58 handler's paper width of 58 unchanged, but reports the POS58Rtl printer type
 * and turns the right-to-left flag on.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    public class POS58RtlReceiptPrinterHandler : POS58ReceiptPrinterHandler
    {
        public override PosPrinterType PrinterType => PosPrinterType.POS58Rtl;

        protected override bool IsRightToLeft => true;
    }
}
