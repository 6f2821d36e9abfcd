/*
 * Runs a child add-item workflow for either a list of items or a single item. Each child receives
 * the Order, its Item, an optional insert Index, a SPLIT_QUANTITY flag and the shared order-change
 * payload. Child workflows go through WorkflowExecutor with AutoTransition off, so the executor
 * does not move this runner on when a child completes; the runner chooses its own default
 * transition after starting them all.
 */
using System;
using System.Collections.Generic;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Events;

namespace Brinevex.Pos.Common.Tasks
{
    public class AddItemWorkflowRunner : WorkflowRunner
    {
        public override void Execute()
        {
            var items = Context.GetVariable<List<OrderItem>>("Items");

            OrderChangedPayload orderChangedPayload = Context.GetVariable<OrderChangedPayload>("ORDER_CHANGE_PAYLOAD_VARIABLE_KEY");

            // Index is used only when the workflow is moving forward; for any other action it is
            // null.
            int? index = Context.Action == WorkflowAction.Forward ? Context.GetVariable<int?>("Index") : null;

            if (items != null)
            {
                // repeat for each item in collection
                // NOTE: index is set only for first item from the collection if specified
                for (int i = 0; i < items.Count; i++)
                {
                    var runnerItem = items[i];

                    // With Items holding three entries and Index 2, the first child gets Index 2
                    // and the other two get null; all three get SPLIT_QUANTITY true.
                    RunAddItemWorkflow(runnerItem, i == 0 ? index : null, true, orderChangedPayload);
                }
            }
            else
            {
                // Without an Items list the single Item variable is used and SPLIT_QUANTITY is
                // false.
                RunAddItemWorkflow(Context.GetVariable<OrderItem>("Item"), index, false, orderChangedPayload);
            }
            
            // use default transition to move forward
            this.ChooseTransition();
        }

        private void RunAddItemWorkflow(OrderItem item, int? index, bool isQuantitySplit, OrderChangedPayload orderChangePayload)
        {
            var workflow = this.GetWorkflow();

            CopyVariables(workflow);
            workflow.SetVariable("Order", this.Order);
            workflow.SetVariable("Item", item);
            workflow.SetVariable("Index", index);
            workflow.SetVariable("SPLIT_QUANTITY", isQuantitySplit);
            workflow.SetVariable("ORDER_CHANGE_PAYLOAD_VARIABLE_KEY", orderChangePayload);

            BrinevexContainer.Resolve<WorkflowExecutor>().Execute(new WorkflowExecutorPayload(workflow) { ErrorTransitionName = "Error", AutoTransition = false });
        }
    }
}
