/*
 * Base for POS workflow tasks. It exposes the current Order stored under the "Order" context
 * variable and a helper that publishes view requests. Subclasses must state whether they accept
 * back navigation.
 */
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Workflow;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Tasks
{
    public abstract class BrinevexWorkflowTask : Brinevex.Workflow.Task
    {
        public abstract bool AcceptsBack { get; }

        /// <summary>
        /// Nothing is cached. Each get reads the context and each set writes it, so tasks sharing a
        /// context share one order.
        /// </summary>
        public Order Order
        {
            get => Context.GetVariable<Order>(nameof(Order));
            set => Context.SetVariable(nameof(Order), value);
        }

        protected void ShowView(string uri, bool forceReload = false)
        {
            EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(uri, forceReload));
        }
    }
}
