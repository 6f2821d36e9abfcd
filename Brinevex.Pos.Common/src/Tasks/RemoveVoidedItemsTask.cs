/*
 * Takes each canceled item out of the current order. Each one is recorded with the void service
 * first, and is also deleted through the order service when it was already confirmed.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class RemoveVoidedItemsTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            var orderService = BrinevexContainer.Resolve<IOrderService>();
            var voidService = BrinevexContainer.Resolve<IVoidService>();

            // ToList takes a snapshot, so Order.Remove inside the loop does not change the
            // sequence being enumerated.
            foreach (var item in Order.Where(x => x.IsCanceled).ToList())
            {
                // Store voided item
                voidService.StoreVoidedItem(item, Order);
                
                // Remove all confirmed items
                if (item.IsConfirmed)
                {
                    orderService.DeleteOrderItem(item.Id);
                }
                Order.Remove(item);
            }

            ChooseTransition();
        }
    }
}
