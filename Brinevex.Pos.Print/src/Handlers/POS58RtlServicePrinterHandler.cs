/*
 * Reuses the POS58 handler's templates and paper width of 58 unchanged, overriding only the
 * reported type, POS58Rtl, and IsRightToLeft, which it sets to true.
 */
namespace Brinevex.Pos.Print.Handlers
{
    public class POS58RtlServicePrinterHandler : POS58ServicePrinterHandler
    {
        public override Core.Models.PosPrinterType PrinterType
        {
            get
            {
                return Core.Models.PosPrinterType.POS58Rtl;
            }
        }

        protected override bool IsRightToLeft
        {
            get
            {
                return true;
            }
        }
    }
}
