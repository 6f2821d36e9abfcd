/*
 * String keys for printer selections and one template name; the Estimate, KitchenTicket, Service
 * and CreditPaymentNote keys equal the Key values returned by the matching selection providers.
 */
namespace Brinevex.Pos.Print
{
    public static class Constants
    {
        public const string RECEIPT_PRINTER_KEY = "ReceiptPrinter";
        public const string ESTIMATE_PRINTER_KEY = "Estimate";
        public const string ORDER_SUMMARY_PRINTER_KEY = "OrderSummary";
        public const string KITCHEN_TICKET_PRINTER_KEY = "KitchenTicket";
        public const string SERVICE_PRINTER_KEY = "Service";
        public const string CREDIT_PAYMENT_NOTE_PRINTER_KEY = "CreditPaymentNote";

        public const string ADDRESS_PATTERN_TEMPLATE_NAME = "Address.Pattern";
    }
}
