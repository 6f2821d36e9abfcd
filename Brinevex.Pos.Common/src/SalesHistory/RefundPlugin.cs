using Brinevex.Workflow;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.SalesHistory
{
    /// <summary>
    /// Refunds the document's lines: its items as the refund's order, with its payments and its
    /// number and id as the reference.
    /// </summary>
    public class RefundPlugin : SalesHistoryPluginBase
    {
        public RefundPlugin() : base("Refund", 1, securityKey: Constants.SECURITY_KEY_REFUND)
        {
        }

        protected override void SetVariables(WorkflowContext context, Document document)
        {
            var order = new Order { User = Session.Get<User>(), Customer = document.Customer };

            foreach (var item in document.Items)
            {
                order.Add(new OrderItem { Product = item.Product, Quantity = item.Quantity, Price = item.Price, Discount = item.Discount, Taxes = item.Taxes, IsSelectedForPayment = true });
            }

            context.SetVariable("Order", order);
            context.SetVariable("PAYMENTS", document.Payments);
            context.SetVariable("ReferenceDocumentNumber", document.Number);
            context.SetVariable("ReferenceDocumentId", document.Id);
        }
    }
}
