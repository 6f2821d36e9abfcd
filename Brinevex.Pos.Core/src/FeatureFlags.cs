/*
 * Gathers the string keys that name optional point-of-sale features, such as payment tax
 * overrides, split payments and the decimal-places format setting.
 */
namespace Brinevex.Pos.Core
{
    public static class FeatureFlags
    {
        public const string PaymentTaxOverride = "Payment.TaxOverride";
        public const string ReceiptCounterChange = "Settings.ReceiptCounterChange";
        public const string NumberOfDecimalPlaces = "Settings.Format.DecimalPlaces";
        public const string SplitPayments = "Payment.SplitPayments";
        public const string CreditPaymentsMenu = "Menu.CreditPayments";
    }
}
