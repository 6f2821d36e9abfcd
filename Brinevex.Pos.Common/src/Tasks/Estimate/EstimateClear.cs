/*
 * Unlocks the current order through the order service for the session user. It then clears
 * IsLocked locally on every item and on the order itself, and calls ChooseTransition().
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Common.Tasks.Estimate
{
    public class EstimateClear : BrinevexWorkflowTask
    {
        public override bool AcceptsBack => false;

        public override void Execute()
        {
            var user = Session.Get<Core.Models.User>();

            BrinevexContainer.Resolve<IOrderService>().UnlockOrder(user, this.Order);

            foreach (var item in Order)
            {
                item.IsLocked = false;
            }

            Order.IsLocked = false;

            this.ChooseTransition();

        }
    }
}
