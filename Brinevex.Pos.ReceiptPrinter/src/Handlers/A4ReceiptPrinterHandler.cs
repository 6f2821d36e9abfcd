/*
 * Supplies A4 printer identity and template names to the template-based base handler, but sends
 * receipts to a print service resolved from the container instead of using the receipt template.
 * Any failure while printing a receipt is logged and shown to the user as an error notification
 * rather than passed to the caller.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    public class A4ReceiptPrinterHandler : ReceiptTemplatePrinterHandlerBase
    {
        private const string RECEIPT_TEMPLATE = "Invoice";
        private const string ITEMS_REPORT_TEMPLATE = "ItemsReport";
        /// <summary>
        /// The Z report and its copy use two different templates.
        /// </summary>
        private const string Z_REPORT_TEMPLATE = "XZReportA4";
        private const string TEST_PAGE_TEMPLATE = "DemoReceipt";
        private const string Z_REPORT_COPY_TEMPLATE = "ZReportA4";

        private const string CREDIT_PAYMENT_TEMPLATE = "CreditPaymentA4";

        public override PosPrinterType PrinterType { get => PosPrinterType.A4; }
        protected override string ReceiptTemplateName => RECEIPT_TEMPLATE;
        protected override string ItemsReportTemplateName => ITEMS_REPORT_TEMPLATE;
        protected override float PaperWidth { get; }
        protected override string ZReportTemplateName => Z_REPORT_TEMPLATE;
        protected override string DemoReceiptTemplateName => TEST_PAGE_TEMPLATE;
        protected override string ZReportCopyTemplateName => Z_REPORT_COPY_TEMPLATE;
        protected override string CreditPaymentTemplateName => CREDIT_PAYMENT_TEMPLATE;
        /// <summary>
        /// Read on every access, so it follows the translation service's current direction.
        /// </summary>
        protected override bool IsRightToLeft => TranslationService.IsRightToLeft;
        private static readonly ILogger logger = LoggerFactory.GetLogger<A4ReceiptPrinterHandler>();

        public override void PrintReceipt(Document document, IPrinter printer)
        {
            try
            {
                // Resolved on each call, not cached.
                var printService = BrinevexContainer.Resolve<IPrintService>();

                // If Resolve returns null, nothing prints and no notification is raised.
                printService?.PrintInvoice(document, printer.Settings);

            } catch(System.Exception ex)
            {
                // The exception is not rethrown, so callers always see success.
                logger.Error(ex);

                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(
                    new Notification(ex.Message, NotificationMessageType.Error));
            }
        }
    }
}
