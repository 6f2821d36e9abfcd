/*
 * Saves the current order through the order service when it has items, then moves the order's
 * round number past the highest round among its new items. An empty order is neither saved nor
 * changed.
 */
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class SaveOrderTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack => false;


        public override void Execute()
        {
            if (this.Order.HasItems)
            {
                var currentOrderNumber = Order.OrderNumber;

                var orderService = BrinevexContainer.Resolve<IOrderService>();

                orderService.Save(this.Order);

                // Update round number only after order has been saved successfuly, to support parked rounds
                if (Order.Any(x => x.IsNew))
                {
                    // For example, new items in rounds 2 and 3 set RoundNumber to 4. If Save
                    // throws, this line is never reached.
                    Order.RoundNumber = Order.Where(x => x.IsNew).Max(x => x.RoundNumber) + 1;
                }
            }

            ChooseTransition();
        }
    }
}
