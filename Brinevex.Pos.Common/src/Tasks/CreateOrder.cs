/*
 * Workflow step that does nothing to an order without items; otherwise it stamps added items with
 * the order number and current user, saves the order, and may advance its round number. Back
 * navigation is refused.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common.Events;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class CreateOrder : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
        {
            if (Order.HasItems)
            {
                var orderNumber = Order.OrderNumber;

                foreach (var item in Order.AddedItems)
                {
                    item.OrderNumber = orderNumber;
                    item.UserId = Session.Get<User>().Id;
                }

                Singleton<Facade.OrderFacade>.Instance.Save(Order);

                if (Order.Any(x => x.IsNew))
                {
                    // The next round is one past the highest round among items still flagged new,
                    // so new items in round 2 give round 3.
                    Order.RoundNumber = Order
                        .Where(x => x.IsNew)
                        .Max(x => x.RoundNumber) + 1;
                }
            }

            ChooseTransition();
        }
    }
}
