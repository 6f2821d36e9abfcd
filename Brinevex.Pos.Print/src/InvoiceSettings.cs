/*
 * Invoice options stored under the "Invoice" element of Config.xml: which customer fields and
 * columns appear, title and footer text, and whether A5 templates are used.
 */
namespace Brinevex.Pos.Print
{
    public class InvoiceSettings
    {
        public bool CustomerCode { get; set; }

        public bool CustomerPhoneNumber { get; set; }

        public bool CustomerEmail { get; set; }

        public bool CustomerTaxNumber { get; set; } = true;

        public bool OutstandingBalance { get; set; }

        public string InvoiceTitle { get; set; }

        /// <summary>
        /// XmlSerializer calls this method by naming convention, so a blank or whitespace title is
        /// left out of the file.
        /// </summary>
        public bool ShouldSerializeInvoiceTitle()
        {
            return !string.IsNullOrEmpty(InvoiceTitle?.Trim());
        }

        public bool PaymentTypes { get; set; } = true;

        public bool TaxColumn { get; set; } = true;
        public bool DiscountColumn { get; set; } = true;

        public string Footer { get; set; }
        public bool IsFooterCentered { get; set; }

        /// <summary>
        /// Read by TemplateResolverBase: only while true do the A5 resolvers return a template
        /// path.
        /// </summary>
        public bool IsUsingA5Template { get; set; }
    }
}
