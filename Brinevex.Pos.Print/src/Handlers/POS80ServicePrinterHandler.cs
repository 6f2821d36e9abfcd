/*
 * Sets up ServiceTemplatePrinterHandlerBase for the POS80 printer type by overriding its members.
 * It supplies the three template names for estimates, kitchen tickets and cash-out reports, and a
 * paper width of 80. POS80RtlServicePrinterHandler inherits all of these and changes only the type
 * and the text direction.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Handlers
{
    public class POS80ServicePrinterHandler : ServiceTemplatePrinterHandlerBase
    {
        public override Core.Models.PosPrinterType PrinterType
        {
            get
            {
                return Core.Models.PosPrinterType.POS80;
            }
        }

        /// <summary>
        /// These are plain string keys, and POS58ServicePrinterHandler uses the same three values,
        /// so the two widths differ here only in PaperWidth.
        /// </summary>
        private const string ESTIMATE_TEMPLATE = "OrderEstimate";
        private const string KITCHEN_TICKET_TEMPLATE = "KitchenTicket";
        private const string USER_CASH_OUT_TEMPLATE = "UserCashOut";

        protected override string EstimateTemplateName
        {
            get
            {
                return ESTIMATE_TEMPLATE;
            }

        }

        protected override string KitchenTicketTemplateName
        {
            get
            {
                return KITCHEN_TICKET_TEMPLATE;
            }

        }

        protected override string UserCashOutTemplateName
        {
            get
            {
                return USER_CASH_OUT_TEMPLATE;
            }
        }

        protected override float PaperWidth
        {
            get
            {
                return 80;
            }
        }
    }

}
