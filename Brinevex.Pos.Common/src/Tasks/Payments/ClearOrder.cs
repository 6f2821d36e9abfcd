/*
 * Deletes the order through the order service, but only when it has an order number. If every item
 * is selected for payment, the whole order is passed to Delete; otherwise Delete also gets the
 * distinct round numbers of the selected items. The workflow then moves forward.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

using System.Linq;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class ClearOrder : BrinevexWorkflowTask
    {
        public override bool AcceptsBack => false;

        public override void Execute()
        {
            if (!string.IsNullOrEmpty(Order.OrderNumber))
            {
                var hasUnpaidItems = Order.Any(x => !x.IsSelectedForPayment);

                var orderService = BrinevexContainer.Resolve<IOrderService>();

                if (!hasUnpaidItems)
                {
                    orderService.Delete(Order, Session.Get<User>());
                }
                else
                {
                    // For example, selected items in rounds 1, 1 and 2 give the list 1, 2.
                    var partiallyProcessed = Order.Where(x => x.IsSelectedForPayment)
                        .Select(x => x.RoundNumber)
                        .Distinct()
                        .ToList();

                    orderService.Delete(Order, Session.Get<User>(), partiallyProcessed);
                }
            }

            ChooseTransition();
        }
    }
}
