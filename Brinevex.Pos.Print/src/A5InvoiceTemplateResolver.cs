/*
 * Maps requests for the "Invoice" template to the "InvoiceA5" file through TemplateResolverBase,
 * which returns a path only while the A5 invoice setting is on.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Print
{
    [Order(100)]
    public class A5InvoiceTemplateResolver : TemplateResolverBase
    {
        private const string INVOICE = "Invoice";
        private const string INVOICE_A5 = "InvoiceA5";

        protected override string TemplateName => INVOICE;
        protected override string ResolvedTemplateName => INVOICE_A5;
    }
}
