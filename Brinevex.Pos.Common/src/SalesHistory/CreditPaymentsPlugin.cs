/*
 * Shows the credit payments page over the sales history screen instead of taking a transition, and
 * is offered only to users holding its security key.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.SalesHistory
{
    /// <summary>
    /// Opens the customers' credit payments.
    /// </summary>
    public class CreditPaymentsPlugin : SalesHistoryPluginBase
    {
        public CreditPaymentsPlugin() : base("CreditPayments", 3, "/Brinevex.Pos.Presentation;component/Views/Invoices/ManageCreditPayments.xaml", Constants.SECURITY_KEY_CREDIT_PAYMENTS)
        {
        }
    }
}
