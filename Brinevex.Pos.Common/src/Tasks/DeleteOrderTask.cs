/*
 * Deletes the workflow's current order through the order service, passing the signed-in user taken
 * from the session, and then takes the default transition.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Common.Tasks
{
    public class DeleteOrderTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            var orderService = BrinevexContainer.Resolve<IOrderService>();

            orderService.Delete(Order, Session.Get<User>());

            ChooseTransition();
        }
    }
}
