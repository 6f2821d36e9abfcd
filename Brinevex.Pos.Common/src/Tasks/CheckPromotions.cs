/*
 * Workflow step that announces the context's Item through an add-item event, then stores the
 * payload's IsFeatured flag as IS_ITEM_PROMOTED before choosing a transition.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    public class CheckPromotions : Task
    {
        public override void Execute()
        {
            var payload = new AddOrderItemEventPayload(Context.GetVariable<OrderItem>("Item"));

            EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Publish(payload);

            Context.SetVariable("IS_ITEM_PROMOTED", payload.IsFeatured);

            ChooseTransition();
        }
    }
}
