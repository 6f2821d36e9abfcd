/*
 * Workflow step that sets the selected order item's quantity from the NewQuantity context
 * variable, then picks the next transition.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    public class ChangeQuantityTask : Task
    {
        public override void Execute()
        {
            var selectedItem = Context.GetVariable<OrderItem>("SelectedItem");

            selectedItem.Quantity = Context.GetVariable<decimal>("NewQuantity");

            ChooseTransition();
        }
    }
}
