/*
 * Sets the quantity of the current "Item". A promoted item whose quantity exceeds the default
 * quantity is instead split into clones of default-quantity size plus any remainder, and the
 * clones are left in the "Items" variable.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Common.Tasks
{
    public class SplitQuantityTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            OrderItem item = Context.GetVariable<OrderItem>("Item");

            // The "QUANTITY" variable wins when it is set; otherwise the item's own quantity is
            // used.
            var quantity = Context.GetVariable<decimal?>("QUANTITY") ?? item.Quantity;
            var split = Context.GetVariable<bool>("IS_ITEM_PROMOTED") && quantity > ApplicationData.Instance.DefaultQuantity;

			// remove original item
			if (Context.Action == Workflow.WorkflowAction.Reverse)
			{
				Order.Remove(Context.GetVariable<OrderItem>("SELECTED_ITEM"));
			}

            if (split)
            {
                List<OrderItem> itemsToAdd = new List<OrderItem>();

                decimal total = 0;

                // Example with DefaultQuantity 1 and quantity 3.5: the remainder is 0.5, so the
                // loop adds three clones of 1 until total reaches 3, then one clone of 0.5 is
                // added, four items in all.
                var remainder = quantity % ApplicationData.Instance.DefaultQuantity;

                if (quantity >= ApplicationData.Instance.DefaultQuantity)
                {
                    while (total < quantity - remainder)
                    {
                        AddItemToList(item, itemsToAdd, ApplicationData.Instance.DefaultQuantity);

                        total += ApplicationData.Instance.DefaultQuantity;
                    }
                }

                if (remainder > 0)
                {
                    AddItemToList(item, itemsToAdd, remainder);
                }

                Context.SetVariable("Items", itemsToAdd);
            }
            else
            {
                item.Quantity = quantity;
                item.HasChanges = true;
            }

            ChooseTransition();
        }

        /// <summary>
        /// Clones the item so that each split piece is a separate OrderItem and the original item's
        /// quantity stays untouched.
        /// </summary>
        private static void AddItemToList(OrderItem originalItem, List<OrderItem> items, decimal quantity)
        {
            OrderItem item = originalItem.Clone() as OrderItem;

            item.Quantity = quantity;

            items.Add(item);
        }
    }
}
