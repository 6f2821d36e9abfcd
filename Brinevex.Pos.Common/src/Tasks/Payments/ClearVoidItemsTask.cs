/*
 * Collapses the order to its summary and drops zero-quantity lines. Each canceled line's quantity
 * is taken off matching positive lines, and then the canceled line itself is removed. The task
 * then chooses Positive if any items remain, otherwise Negative.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class ClearVoidItemsTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
        {
            // The summary replaces Order before the loop, so all later index and quantity checks
            // run against the summarized lines.
            Order = Order.GetSummary(true);

            // The loop walks backwards so that RemoveAt only shifts items that have already been
            // visited.
            for (int i = Order.Count - 1; i >= 0; i--)
            {
                // Remove zero quantity items.
                if (Order[i].Quantity == 0)
                {
                    Order.RemoveAt(i);
                }
                else if (Order[i].IsCanceled)
                {
                    // Update canceled item quantity and remove from order.
                    UpdateVoidedItem(Order[i]);

                    Order.RemoveAt(i);
                }
            }

            if (Order.HasItems)
            {
                ChooseTransition(TransitionType.Positive);
            }
            else
            {
                ChooseTransition(TransitionType.Negative);
            }
        }

        /// <summary>
        /// Picks the first matching line with positive quantity, preferring the canceled line's
        /// round and then the lowest Id. For example, canceled -3 against a match of 2: other
        /// becomes -1, the match becomes 0, and the recursion takes the last 1 from the next match.
        /// A matching positive line must exist at each step, otherwise First throws.
        /// </summary>
        private void UpdateVoidedItem(OrderItem other)
        {
            var item = Order.Where(x => x.Quantity > 0)
                    .OrderBy(x=> x.RoundNumber == other.RoundNumber ? 0 : 1)
                    .ThenBy(x => x.Id)
                    .First(x => other.IsMatching(x));

            // Canceled quantities are negative, so Abs gives the amount to subtract.
            var quantity = System.Math.Abs(other.Quantity);

            if (item.Quantity >= quantity)
            {
                // Update item quantity.
                item.Quantity -= quantity;
            }
            else
            {
                // Set quantity to zero and recursively call again.
                other.Quantity += item.Quantity;
                
                item.Quantity = 0;
                
                UpdateVoidedItem(other);
            }
        }
    }
}
