/*
 * Resets the order number through the order service only when the ResetOrderNumberOnClosingDay
 * setting is on, and moves the workflow on either way.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    public class ResetOrderNumberTask : Task
    {
        public override void Execute()
        {
            if (ApplicationData.Instance.ResetOrderNumberOnClosingDay)
            {
                var orderService = BrinevexContainer.Resolve<IOrderService>();

                orderService.ResetOrderNumber();
            }

            ChooseTransition();
        }
    }
}
