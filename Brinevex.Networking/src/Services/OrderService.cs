/*
 * Keeps a point-of-sale order's customer discounts in step with the customer's discount list, and
 * otherwise passes order, lock, transfer and numbering calls straight to the order and counter
 * repositories. A customer discount is looked up first by product and then by walking up the
 * product's group chain. Items that already carry a manual or promotion discount are never
 * changed. Order numbers come from a single named counter that can be incremented or reset, and
 * loaded orders are tied to the current cash register.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Networking.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Networking.Services
{
    public class OrderService : CashRegisterAwareService, IOrderService
    {
        private OrderRepository orderRepository = new OrderRepository();
        private CounterRepository counterRepository = new CounterRepository();

        private static readonly ILogger logger = LoggerFactory.GetLogger<OrderService>();

        /// <summary>
        /// Name of the counter row shared by GetNextOrderNumber and ResetOrderNumber.
        /// </summary>
        private const string ORDER_NUMBER_COUNTER = "Receipt";

        /// <summary>
        /// Resolved from the container on every access rather than cached in a field.
        /// </summary>
        private ICustomerService CustomerService
        {
            get
            {
                return BrinevexContainer.Resolve<ICustomerService>();
            }
        }

        /// <summary>
        /// Returns true only when a product or group discount was found and written to the item.
        /// </summary>
        private bool ApplyDiscount(List<CustomerDiscount> discounts, OrderItem item)
        {

            if (IsManualOrPromotionDiscountAppliedFor(item))
            {
                return false;
            }

            // An earlier customer discount is cleared before searching, so an item that no longer
            // matches any discount ends up with none.
            if (item.DiscountAppliedType.HasFlag(DiscountAppliedType.CustomerDiscount))
            {
                ClearDiscountFor(item);
            }

            // 1. Get item level discount
            var itemDiscount = discounts.FirstOrDefault(x => x.DiscountType == DiscountTarget.Product && x.ItemId.Equals(item.Product.Id));
            if (itemDiscount != null)
            {
                item.Discount = new Discount(itemDiscount.Value);
                item.DiscountAppliedType = DiscountAppliedType.CustomerDiscount;
                return true;
            }

            // 2. if no item level discount exists, Traverse up the group hierarchy
            var groupId = item.Product.Group?.Id ?? 0;
            var group = ProductFacade.Instance.ProductGroups[groupId];

            // Each step moves to the parent group, so the nearest group with a discount wins. For
            // product group A under group B, a discount on A is used before one on B.
            while (group != null)
            {
                var groupDiscount = discounts.FirstOrDefault(x => x.DiscountType == DiscountTarget.Group && x.ItemId.Equals(group.Id));
                if (groupDiscount != null)
                {
                    item.Discount = new Discount(groupDiscount.Value);
                    item.DiscountAppliedType = DiscountAppliedType.CustomerDiscount;
                    return true;
                }

                group = group.Group;
            }

            return false;
        }


        private static void ClearDiscountFor(OrderItem item)
        {
            item.Discount.Reset();
            item.DiscountAppliedType = DiscountAppliedType.None;
        }

        private static bool IsManualOrPromotionDiscountAppliedFor(OrderItem item)
        {
            if (item.DiscountAppliedType.HasFlag(DiscountAppliedType.Manual) ||
                item.DiscountAppliedType.HasFlag(DiscountAppliedType.Promotion))
            {
                logger.Debug($"Manual or promotion discount already applied to [{item}]. Ignoring any customer discounts.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if at least one item received a customer discount.
        /// </summary>
        public bool ApplyDiscounts(Order order)
        {
    
            var discounts = CustomerService.GetCustomerDiscounts(order.Customer).ToList();

            var anyDiscountApplied = false;

            if (discounts.Any())
            {
                // Only items that allow discounts are considered.
                foreach (var item in order.Where(x => x.IsDiscountAllowed))
                {
                    var result = ApplyDiscount(discounts, item);

                    // Once true the flag stays true, while the loop still processes every item.
                    // Per-item results false, true, false give true.
                    if (!anyDiscountApplied)
                    {
                        anyDiscountApplied = result;
                    }
                }
            }
            else
            {
                // With no discounts for the customer, stale customer discounts are removed. The
                // equality check only matches items whose applied type is exactly
                // CustomerDiscount, not combined with other flags.
                foreach(var item in order.Where(x => x.DiscountAppliedType == DiscountAppliedType.CustomerDiscount))
                {
                    ClearDiscountFor(item);
                }
            }

            return anyDiscountApplied;
        }

        /// <summary>
        /// Applies to a single item, using only the discounts returned for this customer and
        /// product.
        /// </summary>
        public bool ApplyDiscount(Customer customer, OrderItem item)
        {
      
            var discounts = CustomerService.GetCustomerDiscounts(customer, item.Product).ToList();

            if (discounts.Any())
            {
                return ApplyDiscount(discounts, item);
            }

            return false;
        }

        public void Delete(Order order, User user)
        {
            orderRepository.DeleteOrder(order.OrderNumber, user.Id);
        }

        public void Delete(Order order, User user, IEnumerable<int> rounds)
        {
            orderRepository.DeleteOrder(order.OrderNumber, user.Id, rounds);
        }


        /// <summary>
        /// Uses the local calendar date at midnight.
        /// </summary>
        public DateTime GetBusinessDay()
        {
            return DateTime.Today;
        }

        public bool HasOpenOrders(User user)
        {
            return orderRepository.HasOpenOrders(user);
        }

        public string GetNextOrderNumber()
        {
            // The new counter value is turned into the order number string.
            return counterRepository.Increment(ORDER_NUMBER_COUNTER).ToString();
        }


        public IEnumerable<OrderTotal> GetOpenOrders()
        {
            return orderRepository.GetOpenOrders();
        }

        public OrderTotal GetOpenOrders(object userId)
        {
            return orderRepository.GetUserTotal(userId);
        }


        /// <summary>
        /// Never returns null. An unknown order number yields a new, empty order carrying that
        /// number, which is not saved here.
        /// </summary>
        public Order GetOrder(string orderNumber, object userId)
        {
            Order order = orderRepository.GetOrder(orderNumber, userId);

            if (order != null)
            {
                // The order counts as locked if any of its items is locked.
                order.IsLocked = order.Any(x => x.IsLocked);
            }
            else
            {
                // Create new order object
                order = new Order
                {
                    OrderNumber = orderNumber
                };
            }

            // Set on both found and new orders.
            order.CashRegister = CurrentCashRegister;

            return order;
        }

        public IEnumerable<OrderTotal> GetOrderTotals()
        {
            return orderRepository.GetOrderTotals();
        }

        public IEnumerable<OrderTotal> GetOrderTotals(object userId)
        {
            return orderRepository.GetOrderTotals(userId);
        }

        public void LockOrder(User user, Order order)
        {
            orderRepository.LockOrder(order.OrderNumber, user, true);
        }

        public void UnlockOrder(User user, Order order)
        {
            orderRepository.LockOrder(order.OrderNumber, user, false);
        }

        public void Save(Order order)
        {
            orderRepository.Save(order);
        }

        public void Transfer(Order order, Order transferredOrder)
        {
            try
            {
                orderRepository.Transfer(order, transferredOrder);
            }
            catch (Exception ex)
            {
                // Logs the failure, then rethrows with `throw;`, which keeps the original stack
                // trace.
                logger.Error(ex);

                throw;
            }
        }

        public void TransferAllOrders(User from, User to)
        {
            orderRepository.TransferAll(from, to);
        }

        public decimal GetOrderedQuantity(object productId)
        {
            return orderRepository.GetOrderedQuantity(productId);
        }

        public void DeleteOrderItem(object id)
        {
            orderRepository.DeleteItem(id);
        }

        public void UpdateOrderTotal(Order order)
        {
            orderRepository.UpdateOrderTotal(order);
        }

        /// <summary>
        /// Sets the order number counter back to 0.
        /// </summary>
        public void ResetOrderNumber()
        {
            counterRepository.SetCounter(ORDER_NUMBER_COUNTER, 0);
        }

        public void UpdateOrderDiscount(object id, Discount discount)
        {
            orderRepository.UpdateOrderDiscount(id, discount);
        }

        public void ChangeOrderName(Order order, string newName)
        {
            orderRepository.ChangeOrderName(order, newName);
        }

    }
}
