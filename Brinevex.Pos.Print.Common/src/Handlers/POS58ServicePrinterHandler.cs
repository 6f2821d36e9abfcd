/*
 * Binds the template printer handler to POS58 printers. It names the three FastReport templates to
 * load and gives a 58 mm paper width. LoadReport applies that width to the template page and its
 * bands when the template's own width differs or a printer margin is set. POS80 uses the same
 * template names, so one template is reflowed to each width.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Print.Common.Handlers
{
    /// <summary>
    /// POS58 service handler for printing estimate.
    /// </summary>
    public class POS58ServicePrinterHandler : ServiceTemplatePrinterHandlerBase
    {
        private const string ESTIMATE_TEMPLATE = "OrderEstimate";
        private const string KITCHEN_TICKET_TEMPLATE = "KitchenTicket";
        private const string USER_CASH_OUT_TEMPLATE = "UserCashOut";

        public override PosPrinterType PrinterType
        {
            get { return PosPrinterType.POS58; }
        }

        protected override string EstimateTemplateName
        {
            get { return ESTIMATE_TEMPLATE; }
        }

        protected override string KitchenTicketTemplateName
        {
            get { return KITCHEN_TICKET_TEMPLATE; }
        }

        protected override string UserCashOutTemplateName
        {
            get { return USER_CASH_OUT_TEMPLATE; }
        }

        protected override float PaperWidth
        {
            // Millimeters. LoadReport sets this as the FastReport page width, and it subtracts the
            // margins before converting the width for the bands.
            get { return 58; }
        }
    }
}
