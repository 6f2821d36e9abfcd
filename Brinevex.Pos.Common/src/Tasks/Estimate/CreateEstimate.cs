/*
 * Calls the order service to lock the order for the session user, then flags each row and the
 * order as locked before taking the default transition.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Common.Tasks.Estimate
{
    /// <summary>
    /// Locks the current order for the session user as an estimate.
    /// </summary>
    public class CreateEstimate : BrinevexWorkflowTask
    {
        public override bool AcceptsBack => false;

        public override void Execute()
        {
            var user = Session.Get<User>();

            BrinevexContainer.Resolve<IOrderService>().LockOrder(user, this.Order);

            // The flags are set only after LockOrder returns, so an exception there leaves the
            // order and its rows unflagged.
            foreach (var item in Order)
            {
                item.IsLocked = true;
            }

            Order.IsLocked = true;

            this.ChooseTransition();
        }
    }
}
