/*
 * Loads the order given by the "OrderNumber" variable for the signed-in user and makes it the
 * workflow's current order. It copies the session user's name, email and access level onto the
 * order's user, and refreshes the discount rule from the settings when a discount is set.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class LoadOrder : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            string orderNumber = Context.GetVariable<string>("OrderNumber");

            User user = Session.Get<User>();

            Order = Singleton<OrderFacade>.Instance.GetOrder(orderNumber, user.Id);
            Order.User.FirstName = user.FirstName;
            Order.User.LastName = user.LastName;
            Order.User.Email = user.Email;
            Order.User.AccessLevel = user.AccessLevel;

            if (Order.Discount.IsSet())
            {
                Order.Discount.DiscountApplyRule = ApplicationData.Instance.DiscountApplyRule;
            }

            // restore round number
            if (Order.HasItems)
            {
                // New items go into the round after the highest one present, so items in rounds 1
                // and 3 give round 4. An order with no items keeps its stored round.
                Order.RoundNumber = Order.Max(x => x.RoundNumber) + 1;
            }

            ChooseTransition();
        }
    }
}
