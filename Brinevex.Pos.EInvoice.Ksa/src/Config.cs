namespace Brinevex.Pos.EInvoice.Ksa
{
    /// <summary>
    /// Settings load from Config.xml under the module name.
    /// </summary>
    [Core.Configuration("Config.xml", "Brinevex.Pos.EInvoice.Ksa", true)]
    public class Config : Core.Configuration<Config>
    {
        internal const string RECEIPT_TEMPLATE_NAME = "Receipt.frx";
        internal const string INVOICE_TEMPLATE_NAME = "Invoice.frx";
        internal const string INVOICE_A5_TEMPLATE_NAME = "InvoiceA5.frx";
        internal const string REFUND_TEMPLATE_NAME = "Refund.frx";

        private static readonly string[] TEMPLATES = new string[]
        {
            RECEIPT_TEMPLATE_NAME, INVOICE_TEMPLATE_NAME, INVOICE_A5_TEMPLATE_NAME, REFUND_TEMPLATE_NAME
        };

        /// <summary>
        /// File-name suffixes that OnReportLoaded matches with EndsWith. Other templates are left
        /// untouched.
        /// </summary>
        internal string[] SupportedTemplates { get; } = TEMPLATES;

        /// <summary>
        /// Force custom invoice template.
        /// </summary>
        public bool UseCustomInvoiceTemplate { get; set; } = false;

        /// <summary>
        /// Maximum width of QR code.
        /// </summary>
        /// <value>To prevent larger than expected code due to long company name.</value>
        public int MaxWidth { get; set; } = 40;

        /// <summary>
        /// Is "TAX INVOICE" label printed on top of the invoice.
        /// </summary>
        public bool PrintDocumentTitle { get; set; } = true;

        /// <summary>
        /// QR code position on invoice.
        /// </summary>
        public QrCodePosition QrCodePosition { get; set; } = QrCodePosition.Bottom;
    }
}
