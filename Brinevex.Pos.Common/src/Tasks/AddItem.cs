/*
 * Adds the order item held in the "Item" context variable to the current order. It either raises
 * the quantity of a matching existing row or adds the item as a new row. The price goes through
 * ToValidPrice, and customer discounts are applied before matching, so rows are compared on their
 * final values. Merged or added rows are also recorded in the order-change payload when the
 * context holds one. A zero quantity leaves the order unchanged, and every run ends with a plain
 * ChooseTransition().
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Tasks;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class AddItem : BrinevexWorkflowTask
    {
        private static ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override bool AcceptsBack => false;

        public override void Execute()
        {
            var item = Context.GetVariable<OrderItem>("Item");

            // A zero quantity skips all of the following steps. The task still transitions at the
            // end.
            if (item.Quantity != 0)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Adding item to the sale. Selected product {item?.Product?.Name}. Quantity: {item?.Quantity}. Price: {item?.Price}");
                }

                var isQuantitySplit = Context.GetVariable<bool>("SPLIT_QUANTITY");

                // This runs before the match below, so x.Price is compared against the adjusted
                // price.
                item.Price = item.Price.ToValidPrice();

                if (Order.Customer != null)
                {
                    // Discounts are applied before matching, so the x.Discount comparison sees the
                    // item's final discount.
                    OrderFacade.Instance.CheckIfExistsAndApplyCustomerDiscounts(Order, item);
                }

                #region Find existing row and increment quantity

                // Merging is allowed only for a quantity split or when RowPerItem is off. When
                // RowPerItem is on and there is no split, the predicate is false for every row, so
                // a new row is always added. A match must agree on product, price, bundle,
                // discount, comment and void reason. A canceled item must also match the round
                // number. LastOrDefault takes the most recent matching row.
                var existingItem = Order.AddedItems.LastOrDefault(x =>
                       (isQuantitySplit || !ApplicationData.Instance.RowPerItem) &&
                       x.Product.Id.Equals(item.Product.Id) &&
                       x.Price.Equals(item.Price) &&
                       object.Equals(x.Bundle, item.Bundle) &&
                       x.Discount.Equals(item.Discount) &&
                       x.Comment == item.Comment &&
                       x.VoidReason == item.VoidReason &&
                       (!item.IsCanceled || x.RoundNumber == item.RoundNumber));

                var orderChange = Context.GetVariable<OrderChangedPayload>("ORDER_CHANGE_PAYLOAD_VARIABLE_KEY");

                if (existingItem != null)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Existing item found in current order. Incrementing quantity.");
                    }

                    // Only the incoming quantity goes through ToValidQuantity. The existing row's
                    // quantity is added as it stands.
                    existingItem.Quantity = (existingItem.Quantity + item.Quantity.ToValidQuantity());


                    // A split merge is not reported. A normal merge marks the payload as Replace
                    // and lists the updated row.
                    if (!isQuantitySplit && orderChange != null)
                    {
                        orderChange.Action = OrderChangeAction.Replace;
                        orderChange.Items.Add(existingItem);
                    }
                }
                else
                {
                    // A canceled item keeps the round number it already carries. Other new rows
                    // join the order's current round.
                    if (!item.IsCanceled)
                    {
                        item.RoundNumber = Order.RoundNumber;
                    }

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Item do not exists in open order. Adding item to current order.");
                    }

                    // New row
                    int? index = Context.GetVariable<int?>("Index");
                    // The optional "Index" variable places the row at a given position. Without it
                    // the row is appended.
                    if (index.HasValue)
                    {
                        Order.Insert(index.Value, item);
                    }
                    else
                    {
                        Order.Add(item);
                    }

                    // The payload is optional, so a missing one is simply skipped.
                    orderChange?.Items.Add(item);
                }
                #endregion

            }

            this.ChooseTransition();
        }
    }
}
