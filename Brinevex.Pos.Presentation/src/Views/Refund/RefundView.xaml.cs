/*
 * Runs the refund step of a workflow. It reads the original order, its payments and the receipt
 * number from the current workflow context, and lets the user choose which items to refund and how
 * to pay the refund. The grid binds to this page's own properties, while the page's DataContext
 * stays the workflow view model. Item selection drives the total and the valid flag through
 * ValidateRefundAndUpdateTotal. OnContinue builds the refund payments, rewrites prices when a
 * fixed cart discount is only partly refunded, writes the results back to the context and hands
 * control to the view model.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Wpf.Toolkit;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Pos.Presentation.Views.Refund
{
    using Payment = Brinevex.Pos.Core.Models.Payment;

    public partial class RefundView : BrinevexPage
    {
        public RefundView()
        {
            InitializeComponent();

            // Bindings inside the grid resolve against the page's properties, such as OrderTotal
            // and AllItemsSelected, while the page's DataContext stays the view model that
            // ViewModel and PaymentTypes cast.
            this.contentGrid.DataContext = this;
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            // OrderTotal is negative, so -OrderTotal gives a positive refund amount; for example,
            // 50 selected gives OrderTotal -50 and a payment of 50.
            var context = ViewModel.Executor.Current;
            var paymentsContextVariable = new List<Payment>();
            var markAsPaid = false;
            var payments = context.GetVariable<List<Payment>>("PAYMENTS");

            if (!toggleCopyPaymentTypes.IsChecked.GetValueOrDefault())
            {
                paymentsContextVariable.Add(new Payment(SelectedPaymentType, -OrderTotal));

                // The document is marked paid only in one case: the original had exactly one
                // payment, its type id matches the chosen type, and every item is refunded.
                if (payments != null && paymentsContextVariable.Count() == 1 && payments.Count() == 1 &&
                    paymentsContextVariable.First().PaymentType.Id.Equals(payments.First().PaymentType.Id) &&
                    Order.All(x => x.IsSelectedForPayment))
                {
                    markAsPaid = true;
                }
            }
            else if (payments != null)
            {
                foreach(var payment in payments)
                {
                    // Each original payment is cloned and its Id cleared, so the refund is
                    // recorded as new payments of the same types and amounts. If the toggle is on
                    // but the context has no payments, the list stays empty and markAsPaid stays
                    // false.
                    var cloned = payment.Clone() as Payment;
                    cloned.Id = null;

                    paymentsContextVariable.Add(cloned);
                }

                markAsPaid = true;
            }

            // This runs before Order is stored, so the context receives the prices with the
            // discount already folded in.
            CheckPricesForPartialRefund();

            context.SetVariable("MarkDocumentPaid", markAsPaid);
            context.SetVariable("PAYMENTS", paymentsContextVariable);
            context.SetVariable("ReferenceDocumentNumber", ReceiptNumber);
            context.SetVariable("Order", Order);

            ((ViewModels.PaymentViewModel)DataContext).Payments = new System.Collections.ObjectModel.ObservableCollection<Core.Models.Payment>(paymentsContextVariable);
            ((ViewModels.PaymentViewModel)DataContext).OrderSummary = Order.GetSummary(false);

            ViewModel.OnContinue();
        }

        private bool _isRefundValid = true;

        private bool _allowUsingSalesPaymentTypes = true;
        public bool AllowUsingSalesPaymentTypes
        {
            get { return _allowUsingSalesPaymentTypes; }
            set
            {
                _allowUsingSalesPaymentTypes = value;
                OnPropertyChanged();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.OnAbort();
        }

        private void OnPaymentChecked(object sender, RoutedEventArgs e)
        {
            this.SelectedPaymentType = (sender as RadioButton).Tag as PaymentType;
        }

        private bool? _allItemsSelected = true;
        private void OnSelectedForPaymentChanged(object sender, RoutedEventArgs e)
        {
            ValidateRefundAndUpdateTotal();
        }

        protected override void OnPageLoaded()
        {
            // Partial refunds are only offered when there is a reference document number; an empty
            // or missing one disables them.
            ReceiptNumber = ViewModel.Executor.Current.GetVariable<string>("ReferenceDocumentNumber");
            IsPartialPaymentAllowed = !string.IsNullOrEmpty(ReceiptNumber);

            OnPropertyChanged(nameof(ReceiptNumber));
            OnPropertyChanged(nameof(IsPartialPaymentAllowed));

            var payments = ViewModel.Executor.Current.GetVariable<List<Brinevex.Pos.Core.Models.Payment>>("PAYMENTS");

            // The payment type of the first original payment is preselected.
            if (payments != null && payments.Any())
            {
                HasMultiplePaymentTypes = payments.Count > 1;

                foreach (var pt in paymentTypesControl.Items)
                {
                    if (((PaymentType)pt).Id.Equals(payments.First().PaymentType.Id))
                    {
                        var container = paymentTypesControl.ItemContainerGenerator.ContainerFromItem(pt) as ContentPresenter;

                        SelectedPaymentType = (PaymentType)pt;

                        // The container is null when the items control has not generated its items
                        // yet; the type is preselected then, but its button is not checked.
                        if (container == null) break;

                        var radio = container.FindVisualChildren<RadioButton>().FirstOrDefault();

                        radio.IsChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to a fixed cart discount with some items left out. Each remaining item gets
        /// a unit price equal to its share of the discounted total divided by its quantity; for
        /// example, a total of 18 over quantity 2 gives a price of 9. Items with zero quantity are
        /// skipped to avoid dividing by zero.
        /// </summary>
        private void CheckPricesForPartialRefund()
        {
            if (Order.Discount.IsSet() && Order.Discount.IsFixedDiscount && IsPartialRefund)
            {
                var prices = new Dictionary<OrderItem, decimal>();

                foreach (var item in Order.Where(x => x.Quantity != 0))
                {
                    prices.Add(item, TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(Order, Order, item) / item.Quantity);
                }

                // Every price is computed before anything is reset, so each item's share comes
                // from the same discounted order.
                foreach (var price in prices)
                {
                    price.Key.Price = price.Value;
                    price.Key.Discount.Reset();
                }

                Order.Discount.Reset();
            }
        }

        private void ValidateRefundAndUpdateTotal()
        {
            var allSelected = Order.All(x => x.IsSelectedForPayment);
            AllowUsingSalesPaymentTypes = allSelected;

            OnPropertyChanged(nameof(OrderTotal));

            // A refund is valid when at least one item is selected.
            IsRefundValid = allSelected || Order.Any(x => x.IsSelectedForPayment);

            // Keeps the tri-state header in step with the items: all selected gives true, some
            // gives null, none gives false. For example, 2 of 3 items gives null, and then sales
            // payment types are turned off.
            if (allSelected)
            {
                _allItemsSelected = true;
            }
            else
            {
                UseSalesPaymentTypes = false;

                _allItemsSelected = Order.Any(x => x.IsSelectedForPayment) ? (bool?)null : false;
            }

            OnPropertyChanged(nameof(AllItemsSelected));
        }

        private ViewModels.WorkflowViewModel ViewModel
        {
            get
            {
                return DataContext as ViewModels.WorkflowViewModel;
            }
        }

        /// <summary>
        /// Returns values indicating if this refund is a partial refund.
        /// </summary>
        private bool IsPartialRefund
        {
            get
            {
                // Partial means at least one item is not selected; a null Order counts as not
                // partial.
                return Order?.Any(x => !x.IsSelectedForPayment) == true;
            }
        }

        private bool _hasMultiplePaymentTypes;
        public bool HasMultiplePaymentTypes
        {
            get { return _hasMultiplePaymentTypes; }
            set
            {
                _hasMultiplePaymentTypes = value;
                OnPropertyChanged();
            }
        }

        public PaymentType SelectedPaymentType { get; set; }

        public List<PaymentType> PaymentTypes
        {
            get
            {
                return (DataContext as ViewModels.PaymentViewModel).PaymentTypes;
            }
        }

        public decimal OrderTotal
        {
            get
            {
                if (!IsPartialRefund)
                {
                    return -Order.TotalSelectedForPayment;
                }

                // For a partial refund, each selected item is counted after its share of the cart
                // discount instead of using the order's selected total.
                return -Order.Where(x => x.IsSelectedForPayment).Sum(x => TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(Order, Order, x));
            }
        }

        public bool IsRefundValid
        {
            get
            {
                return _isRefundValid;
            }
            set
            {
                _isRefundValid = value;
                OnPropertyChanged("IsRefundValid");
            }
        }

        public string ReceiptNumber { get; set; }

        private Order _order;
        public Order Order
        {
            get
            {
                // Loaded once from the context's "Order" summary and cached; every selection
                // change and price rewrite works on this object, which OnContinue stores back.
                if(_order == null)
                {
                    _order = ViewModel.Executor.Current.GetVariable<Order>("Order").GetSummary(false);
                }

                return _order;
            }
        }

        private bool _useSalesPaymentTypes;
        public bool UseSalesPaymentTypes
        {
            get { return _useSalesPaymentTypes; }
            set
            {
                _useSalesPaymentTypes = value;
                OnPropertyChanged();

                // Turning this on selects every item and refreshes the total; turning it off
                // leaves the selection as it is.
                if (value)
                {
                    foreach (var item in Order)
                    {
                        item.IsSelectedForPayment = true;
                    }

                    OnPropertyChanged(nameof(this.OrderTotal));
                }
            }
        }

        public bool IsPartialPaymentAllowed { get; set; }

        public object NoSelection
        {
            // Reads always return null and written values are dropped, so bindings reading it
            // after the notification get null back.
            get
            {
                return null;
            }
            set
            {
                OnPropertyChanged(nameof(this.NoSelection));
            }
        }

        public bool? AllItemsSelected
        {
            get
            {
                return _allItemsSelected;
            }
            set
            {
                // A null from the checkbox becomes false, so clicking from the mixed state clears
                // every item.
                _allItemsSelected = value.GetValueOrDefault();

                foreach (var item in Order.Where(x => x.IsSelectedForPayment != _allItemsSelected))
                {
                    item.IsSelectedForPayment = _allItemsSelected.Value;
                }

                ValidateRefundAndUpdateTotal();
            }
        }

        public bool IsCartDiscountApplied
        {
            get
            {
                // True only when an order is loaded and its cart discount is set.
                return Order?.Discount.IsSet() == true;
            }
        }
    }
}
