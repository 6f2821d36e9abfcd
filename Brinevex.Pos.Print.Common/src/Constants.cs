/*
 * Defines four string constants; being const, their values are compiled into any code that uses
 * them, so changing one requires rebuilding that code.
 */
namespace Brinevex.Pos.Print.Common
{
    public static class Constants
    {
        public const string ESTIMATE_PRINTER_KEY = "Estimate";
        public const string ORDER_SUMMARY_PRINTER_KEY = "OrderSummary";
        public const string KITCHEN_TICKET_PRINTER_KEY = "KitchenTicket";
        public const string SERVICE_PRINTER_KEY = "Service";
    }
}
