/*
 * Maps requests for the "CreditPaymentA4" template to the "CreditPaymentA5" file through
 * TemplateResolverBase, which returns a path only while the A5 invoice setting is on.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Print
{
    [Order(110)]
    public class A5CreditPaymentTemplateResolver : TemplateResolverBase
    {
        private const string CREDIT_PAYMENT_TEMPLATE_NAME = "CreditPaymentA4";
        private const string CREDIT_PAYMENT_TEMPLATE_NAME_A5 = "CreditPaymentA5";

        protected override string TemplateName => CREDIT_PAYMENT_TEMPLATE_NAME;
        protected override string ResolvedTemplateName => CREDIT_PAYMENT_TEMPLATE_NAME_A5;
    }
}
