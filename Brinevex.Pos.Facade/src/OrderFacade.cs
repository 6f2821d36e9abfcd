/*
 * Gives callers one entry point for orders, cash registers and clock-out, passing most calls
 * straight to IOrderService, ICashRegisterService and IDocumentService, each resolved from
 * BrinevexContainer on first read of its property and then kept. The current cash register is
 * placed in the container on first request. The facade's own logic builds unsaved orders, restores
 * line prices, taxes and customer discounts from the stored order, and reloads and retotals both
 * orders after a transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Facade
{
    using Core;
    using Core.Models;
    using Services;

    public class OrderFacade : Singleton<OrderFacade>
    {
        /// <summary>
        /// Backing fields for the lazily resolved services below; each stays null until its
        /// property is first read.
        /// </summary>
        private IOrderService _orderService;
        private ICashRegisterService _cashRegisterService;
        private IDocumentService _documentService;

        private IOrderService OrderService
        {
            get
            {
                if (_orderService == null)
                {
                    _orderService = BrinevexContainer.Resolve<IOrderService>();
                }

                return _orderService;
            }
        }

        private ICashRegisterService CashRegisterService
        {
            get
            {
                if (_cashRegisterService == null)
                {
                    _cashRegisterService = BrinevexContainer.Resolve<ICashRegisterService>();
                }

                return _cashRegisterService;
            }
        }

        private IDocumentService DocumentService
        {
            get
            {
                if (_documentService == null)
                {
                    _documentService = BrinevexContainer.Resolve<IDocumentService>();
                }

                return _documentService;
            }
        }

        /// <summary>
        /// The container entry acts as the cache: when it yields null, the service's current
        /// register is fetched and registered, so later calls find it there.
        /// </summary>
        public CashRegister GetCashRegister()
        {
            var cashRegister = BrinevexContainer.Resolve<CashRegister>();

            if (cashRegister == null)
            {
                cashRegister = CashRegisterService.Current;

                BrinevexContainer.Register<CashRegister>(cashRegister);
            }

            return cashRegister;
        }

        public IEnumerable<CashRegister> GetCasheRegisters()
        {
            return CashRegisterService.GetCashRegisters();
        }

        /// <summary>
        /// A null userId selects the service overload without a user instead of passing null
        /// through.
        /// </summary>
        public IEnumerable<OrderTotal> GetOrdersTotals(object userId = null)
        {
            if (userId == null)
            {
                return OrderService.GetOrderTotals();
            }
            else
            {
                return OrderService.GetOrderTotals(userId);
            }
        }

        public IEnumerable<OrderTotal> GetOpenOrders()
        {
            return OrderService.GetOpenOrders();
        }

        public OrderTotal GetOpenOrders(object userId)
        {
            return OrderService.GetOpenOrders(userId);
        }

        public Order GetOrder(string orderNumber, object userId)
        {
            // A null number means a new, unsaved order of this user bound to this register rather
            // than a lookup; it takes the next order number.
            if (orderNumber == null)
            {
                return new Order()
                {
                    CashRegister = GetCashRegister(),
                    OrderNumber = GetNextOrderNumber(),
                    User = new User { Id = userId }
                };
            }

            // ResetPrices treats a null result from this lookup as an order that was never stored.
            return OrderService.GetOrder(orderNumber, userId);
        }

        public bool HasOpenOrders(User user)
        {
            return OrderService.HasOpenOrders(user);
        }

        /// <summary>
        /// Without an item the whole order goes to ApplyDiscounts; with one, only that item is
        /// checked against the order's customer. The service's answer is returned as is.
        /// </summary>
        public bool CheckIfExistsAndApplyCustomerDiscounts(Order order, OrderItem item = null)
        {
            if (item == null)
            {
                return OrderService.ApplyDiscounts(order);
            }
            else
            {
                return OrderService.ApplyDiscount(order.Customer, item);
            }
        }

        public void ResetPrices(Order order)
        {
            // Values are restored from the stored copy of the order; a line never stored (or an
            // order never stored) keeps its own price, and only where an exemption or override took
            // its taxes are its product's taxes restored with its price recomputed.
            var storedOrder = GetOrder(order.OrderNumber, order.User.Id);

            foreach (var item in order)
            {
                // Lines are matched to the stored order by Id; with no stored order every line
                // counts as never stored.
                var product = storedOrder?.FirstOrDefault(x => x.Id.Equals(item.Id));

                if (product == null)
                {
                    if (item.IsTaxOverride)
                    {
                        // The taxes the line kept are taken out of its price, as RemoveAllTaxes takes
                        // them, before its product's are added.
                        var priceBeforeTax = item.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(item.Price, item.Taxes);
                        item.Taxes = new TaxList(item.Product.Taxes);
                        item.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(priceBeforeTax, item.Taxes);
                    }
                }
                else if (storedOrder.Customer?.IsTaxExempt ?? false)
                {
                    // The stored price is treated as untaxed here: the catalog taxes of the line's
                    // product are restored and applied on top of it.
                    item.Taxes = product.Product.Taxes;
                    item.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(product.Price, item.Taxes);
                }
                else
                {
                    item.Taxes = product.Taxes;
                    item.Price = product.Price;
                }

                // Cleared in every branch, so after a reset no line is left marked as overridden.
                item.IsTaxOverride = false;

                // Only customer discounts are reset, to the stored line's own discount where it had
                // another kind; manual and promotion discounts are kept.
                if (item.DiscountAppliedType == DiscountAppliedType.CustomerDiscount)
                {
                    if (product != null && product.DiscountAppliedType != DiscountAppliedType.CustomerDiscount)
                    {
                        item.Discount = product.Discount;
                        item.DiscountAppliedType = product.DiscountAppliedType;
                    }
                    else
                    {
                        // Here the line's current Discount is reset in place, whereas the branch
                        // above swaps in the stored line's.
                        item.Discount.Reset();
                        item.DiscountAppliedType = DiscountAppliedType.None;
                    }
                }
            }
        }

        public DateTime GetBusinessDay()
        {
            return OrderService.GetBusinessDay();
        }

        /// <summary>
        /// The service moves the items first; each saved order is then reloaded by number and user
        /// and retotalled, and null is returned when target.Id is null.
        /// </summary>
        public Order Transfer(Order source, Order target)
        {
            OrderService.Transfer(source, target);

            if (source.Id != null)
            {
                // Clear discount if not transfered to the same order
                if (ShouldClearDiscount(source, target))
                {
                    ClearDiscount(source);
                }

                // The total is updated on a freshly loaded copy, not on the source object passed
                // in.
                UpdateOrderTotal(GetOrder(source.OrderNumber, source.User.Id));
            }

            if (target.Id != null)
            {
                var newTarget = GetOrder(target.OrderNumber, target.User.Id);

                UpdateOrderTotal(newTarget);

                return newTarget;
            }

            return null;
        }

        public void TransferAllOrders(User sourceUser, User targetUser)
        {
            OrderService.TransferAllOrders(sourceUser, targetUser);
        }

        /// <summary>
        /// Uses CashRegisterService.Current directly, not the register cached in the container by
        /// GetCashRegister.
        /// </summary>
        public void ClockOut(IEnumerable<object> usersIds)
        {
            DocumentService.ClockOut(CashRegisterService.Current, usersIds);
        }

        public string GetNextOrderNumber()
        {
            return OrderService.GetNextOrderNumber();
        }

        public bool HasOrders(User user)
        {
            return GetOpenOrders().Any();
        }

        public void Save(Order order)
        {
            OrderService.Save(order);
        }

        public void UpdateOrderTotal(Order order)
        {
            OrderService.UpdateOrderTotal(order);
        }

        /// <summary>
        /// Only the stored order with this Id gets the default discount; order.Discount is not
        /// assigned here.
        /// </summary>
        public void ClearDiscount(Order order)
        {
            OrderService.UpdateOrderDiscount(order.Id, Discount.Default);
        }

        /// <summary>
        /// The order number doubles as its name. Stored orders are renamed through the service only
        /// when the name changes; unsaved orders are renamed in memory only.
        /// </summary>
        public void ChangeOrderName(Order order, string newName)
        {
            if (order.Id != null &&
                order.OrderNumber != newName)
            {
                OrderService.ChangeOrderName(order, newName);
            }

            order.OrderNumber = newName;
        }

        private static bool ShouldClearDiscount(Order source, Order target)
        {
            // Example: a set fixed discount on order 5 moved to order 5 is kept; moved to order 7
            // or to an unsaved order it is cleared. Unset or non-fixed discounts are never cleared
            // here.
            return source.Discount.IsSet() && source.Discount.IsFixedDiscount && (target.Id == null || !source.Id.Equals(target.Id));
        }
    }
}
