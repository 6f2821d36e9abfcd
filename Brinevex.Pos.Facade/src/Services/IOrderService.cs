using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Contract for open orders, their numbering, discounts, transfers and locking.
    /// </summary>
    public interface IOrderService
    {
        /// <summary>
        /// Gets order with specified number.
        /// </summary>
        /// <param name="orderNumber">Order number.</param>
        /// <param name="userId">User id that opened order.</param>
        Order GetOrder(string orderNumber, object userId);

        /// <summary>
        /// Gets order totals.
        /// </summary>
        IEnumerable<OrderTotal> GetOrderTotals();

        /// <summary>
        /// Gets users order totals.
        /// </summary>
        IEnumerable<OrderTotal> GetOrderTotals(object userId);
        /// <summary>
        /// Open order totals across all users.
        /// </summary>
        IEnumerable<OrderTotal> GetOpenOrders();

        /// <summary>
        /// Returns a single total for one user's open orders, unlike the all-users overload.
        /// </summary>
        OrderTotal GetOpenOrders(object userId);

        /// <summary>
        /// Quantity of a product currently on open orders.
        /// </summary>
        decimal GetOrderedQuantity(object productId);

        /// <summary>
        /// Saves the order.
        /// </summary>
        /// <param name="order">Order.</param>
        void Save(Order order);

        /// <summary>
        /// Deletes the order.
        /// </summary>
        /// <param name="order">Order.</param>
        void Delete(Order order, User user);

        /// <summary>
        /// Deletes the order.
        /// </summary>
        /// <param name="order">Order.</param>
        /// <param name="user">User performing the delete operation.</param>
        void Delete(Order order, User user, IEnumerable<int> rounds);

        /// <summary>
        /// Applies the discounts.
        /// </summary>
        /// <param name="order">Order.</param>
        /// <returns>True if discounts were applied.</returns>
        bool ApplyDiscounts(Order order);

        /// <summary>
        /// Applies the discount to order item.
        /// </summary>
        /// <param name="customer">Customer.</param>
        /// <param name="item">Item.</param>
        /// <returns>True if discount was applied.</returns>
        bool ApplyDiscount(Customer customer, OrderItem item);

        /// <summary>
        /// Gets the business day start and end.
        /// </summary>
        /// <returns>The business day.</returns>
        DateTime GetBusinessDay();

        /// <summary>
        /// Transfers source order to destination order.
        /// </summary>
        /// <param name="order">Order.</param>
        /// <param name="transferredOrder">Order to transfer source order to.</param>
        void Transfer(Order order, Order transferredOrder);

        /// <summary>
        /// Transfers all open orders to selected user.
        /// </summary>
        /// <param name="from">Source user.</param>
        /// <param name="to">Destination user.</param>
        void TransferAllOrders(User from, User to);

        /// <summary>
        /// Locks the order.
        /// </summary>
        /// <param name="user">User to lock order for.</param>
        /// <param name="order">Order to lock.</param>
        void LockOrder(User user, Order order);

        /// <summary>
        /// Unlocks the order.
        /// </summary>
        /// <param name="user">User that locked order.</param>
        /// <param name="order">Order to unlock.</param>
        void UnlockOrder(User user, Order order);

        /// <summary>
        /// Determines if specified user has open orders.
        /// </summary>
        bool HasOpenOrders(User user);
        /// <summary>
        /// Next order number; ResetOrderNumber restarts the sequence.
        /// </summary>
        string GetNextOrderNumber();
        /// <summary>
        /// Removes one order item by id without loading the order.
        /// </summary>
        void DeleteOrderItem(object id);
        /// <summary>
        /// Recalculates and stores the total of the given order.
        /// </summary>
        void UpdateOrderTotal(Order order);
        /// <summary>
        /// Restarts order numbering used by GetNextOrderNumber.
        /// </summary>
        void ResetOrderNumber();
        /// <summary>
        /// Stores a discount on the order with the given id.
        /// </summary>
        void UpdateOrderDiscount(object id, Discount discount);
        /// <summary>
        /// Renames an order without other changes.
        /// </summary>
        void ChangeOrderName(Order order, string newName);
    }
}
