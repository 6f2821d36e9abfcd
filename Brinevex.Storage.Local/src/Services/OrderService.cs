/*
 * Order storage and customer discounts for the point-of-sale, backed by a local data file. Most
 * calls pass straight to an order repository or a counter repository. Discount logic works on
 * in-memory order items. It reads the customer's discounts through a CustomerService opened on the
 * same database file, and reads the product group tree from the ProductFacade singleton. A
 * customer discount is written only where no manual or promotion discount is already set. A stale
 * customer discount is cleared before a new search, so the item ends with either the newly found
 * discount or none.
 */
using Brinevex.Common;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Services
{
    public class OrderService : LocalService, IOrderService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created by InitializeRepositories, which both constructors call, so these fields are set
        /// before any public method runs.
        /// </summary>
        private OrderRepository orderRepository;
        private CounterRepository counterRepository;
        private CustomerService customerService;

        /// <summary>
        /// Name of the counter row shared by GetNextOrderNumber and ResetOrderNumber.
        /// </summary>
        private const string ORDER_NUMBER_COUNTER = "Receipt";

        public OrderService() : base()
        {
            InitializeRepositories();
        }

        public OrderService(string dataFile) : base(dataFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            this.orderRepository = InitializeRepository<OrderRepository>();
            this.counterRepository = InitializeRepository<CounterRepository>();
            // Opened on this service's DatabaseFile, so customer discounts are read from the same
            // data file as orders, and disposed together with this service.
            this.customerService = new CustomerService(DatabaseFile);
        }

        /// <summary>
        /// Applies the discount for the specified item.
        /// </summary>
        /// <param name="discounts">The customer discounts.</param>
        /// <param name="item">The item.</param>
        private bool ApplyDiscount(List<CustomerDiscount> discounts, OrderItem item)
        {
            if (IsManualOrPromotionDiscountAppliedFor(item))
                return false;

            // An earlier customer discount is reset first. If no match is found below, the item is
            // left with no discount rather than the old one.
            if (item.DiscountAppliedType.HasFlag(DiscountAppliedType.CustomerDiscount))
                ClearDiscountFor(item);

            var itemDiscount = discounts.FirstOrDefault(x => x.DiscountType == DiscountTarget.Product && x.ItemId.Equals(item.Product.Id));

            if (itemDiscount != null)
            {
                // Assign discount to order item
                item.Discount = new Discount(itemDiscount.Value);

                item.DiscountAppliedType = DiscountAppliedType.CustomerDiscount;

                return true;
            }

            // Not found, now check if customer has discount on product group
            var group = Singleton<ProductFacade>.Instance.ProductGroups[((long?)item.Product.Group?.Id ?? 0L)];

            while (group != null)
            {
                var groupDiscount = discounts.FirstOrDefault(x => x.DiscountType == DiscountTarget.Group && x.ItemId.Equals(group.Id));
                if (groupDiscount != null)
                {
                    // Assign discount to order item
                    item.Discount = new Discount(groupDiscount.Value);

                    item.DiscountAppliedType = DiscountAppliedType.CustomerDiscount;

                    return true;
                }

                // Moves to the parent group. The root's null parent ends the search.
                group = group.Group;
            }

            return false;
        }

        private static void ClearDiscountFor(OrderItem item)
        {
            item.Discount.Reset();
            item.DiscountAppliedType = DiscountAppliedType.None;
        }

        /// <summary>
        /// Manual and promotion discounts take priority, so both discount entry points check this
        /// before changing an item.
        /// </summary>
        private static bool IsManualOrPromotionDiscountAppliedFor(OrderItem item)
        {
            if (item.DiscountAppliedType.HasFlag(DiscountAppliedType.Manual) || item.DiscountAppliedType.HasFlag(DiscountAppliedType.Promotion))
            {
                logger.Debug($"Manual or promotion discount already applied to [{item}]. Ignoring any customer discounts.");
                return true;
            }

            return false;
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.orderRepository.Dispose();
            this.counterRepository.Dispose();
            this.customerService.Dispose();
        }

        /// <summary>
        /// Returns true if at least one item got a customer discount. Every eligible item is still
        /// processed after the first success, because result only latches from false to true.
        /// </summary>
        public bool ApplyDiscounts(Order order)
        {
            var discounts = customerService.GetCustomerDiscounts(order.Customer).ToList();
            var result = false;

            // Discounts are fetched once for the whole order and reused for each item that allows
            // discounts.
            if (discounts.Any())
            {
                // Has discounts, apply if there is only automatic
                foreach (var orderItem in order.Where(x => x.IsDiscountAllowed))
                {
                    var applied = this.ApplyDiscount(discounts, orderItem);

                    if (!result)
                    {
                        result = applied;
                    }
                }
            }
            else
            {
                // Has no discounts, clear discount for items that have it previously assigned
                foreach (var orderItem in order.Where(x => x.DiscountAppliedType == DiscountAppliedType.CustomerDiscount))
                {
                    ClearDiscountFor(orderItem);
                }
            }

            return result;
        }

        public bool ApplyDiscount(Customer customer, OrderItem item)
        {
            // Checked here before the repository query, so items carrying a manual or promotion
            // discount cost no lookup.
            if (IsManualOrPromotionDiscountAppliedFor(item))
                return false;

            var discounts = customerService.GetCustomerDiscounts(customer, item.Product).ToList();

            // Short-circuits, so with no discounts for this customer and product the item is left
            // untouched, including any earlier customer discount.
            return discounts.Any() && ApplyDiscount(discounts, item); 
        }

        public void Delete(Order order, User user)
        {
            orderRepository.DeleteOrder(order.OrderNumber, user.Id);
        }

        public void Delete(Order order, User user, IEnumerable<int> rounds)
        {
            orderRepository.DeleteOrder(order.OrderNumber, user.Id, rounds);
        }

        public DateTime GetBusinessDay()
        {
            // The business day is the local calendar date at midnight, not a stored value.
            return DateTime.Today;
        }

        public bool HasOpenOrders(User user)
        {
            return orderRepository.HasOpenOrders(user);
        }

        /// <summary>
        /// Each call advances the shared counter, so two calls never return the same number unless
        /// ResetOrderNumber runs between them.
        /// </summary>
        public string GetNextOrderNumber()
        {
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
        /// Never returns null: an unknown number yields a new empty order of the user carrying that
        /// number.
        /// </summary>
        public Order GetOrder(string orderNumber, object userId)
        {
            var order = orderRepository.GetOrder(orderNumber, userId);

            if (order != null)
            {
                // Update order lock, if any item inside is locked, then it should be locked
                order.IsLocked = order.Any(x => x.IsLocked);

                return order;
            }

            // The placeholder carries only the number and a User holding the given id. It has no
            // items and is not saved here.
            return new Order()
            {
                OrderNumber = orderNumber,
                User = new User { Id = userId }
            };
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
            this.orderRepository.Save(order);
        }

        public void Transfer(Order order, Order transferredOrder)
        {
            try
            {
                this.orderRepository.Transfer(order, transferredOrder);
            }
            catch (Exception ex)
            {
                // Logged here and rethrown with throw; so callers still see the original exception
                // and stack trace.
                logger.Error(ex);
                throw;
            }
        }

        public void TransferAllOrders(User from, User to)
        {
            this.orderRepository.TransferAll(from, to);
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
            this.orderRepository.UpdateOrderTotal(order);
        }

        public void ResetOrderNumber()
        {
            // Sets the counter back to 0, the value GetNextOrderNumber increments from.
            counterRepository.SetCounter(ORDER_NUMBER_COUNTER, 0);
        }

        public void UpdateOrderDiscount(object id, Discount discount)
        {
            this.orderRepository.UpdateOrderDiscount(id, discount);
        }

        public void ChangeOrderName(Order order, string newName)
        {
            this.orderRepository.ChangeOrderName(order, newName);
        }
    }
}
