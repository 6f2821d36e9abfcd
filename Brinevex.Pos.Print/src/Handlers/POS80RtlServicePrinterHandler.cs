/*
 * Reuses the POS80 handler's templates and paper width of 80 unchanged, overriding only the
 * reported type, POS80Rtl, and IsRightToLeft, which it sets to true.
 */
namespace Brinevex.Pos.Print.Handlers
{
    public class POS80RtlServicePrinterHandler : POS80ServicePrinterHandler
    {
        public override Core.Models.PosPrinterType PrinterType
        {
            get
            {
                return Core.Models.PosPrinterType.POS80Rtl;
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
