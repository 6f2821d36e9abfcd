using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of paying an order: the order of the current workflow, the payments made and
    /// the payment types offered.
    /// </summary>
    public class PaymentViewModel : WorkflowViewModel
    {
        /// <summary>
        /// The payment or refund workflow's view model.
        /// </summary>
        public static PaymentViewModel Current => GetCurrent<PaymentViewModel>();

        private Order _order;
        private Order _orderSummary;
        private ObservableCollection<Payment> _payments = new ObservableCollection<Payment>();
        private List<PaymentType> _paymentTypes;
        private List<Customer> _customers;
        private decimal? _amount;

        public PaymentViewModel()
        {
            Discount = new RelayCommand(x => OnContinue("Discount"), null, Constants.SECURITY_KEY_DISCOUNT);
            TaxOverride = new RelayCommand(x => OnContinue("TaxOverride"), null, Constants.SECURITY_KEY_TAX_OVERRIDE);
        }

        public RelayCommand Discount { get; }

        public RelayCommand TaxOverride { get; }

        /// <summary>
        /// The "Order" variable of the current workflow unless one is set.
        /// </summary>
        public Order Order
        {
            get => _order ??= Executor.Current?.GetVariable<Order>("Order");
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// The order's lines summed up for display and payment.
        /// </summary>
        public Order OrderSummary
        {
            get => _orderSummary ??= Order?.GetSummary(false);
            set
            {
                _orderSummary = value;
                OnPropertyChanged(nameof(OrderSummary));
            }
        }

        public ObservableCollection<Payment> Payments
        {
            get => _payments;
            set
            {
                _payments = value;
                OnPropertyChanged(nameof(Payments));
            }
        }

        public List<PaymentType> PaymentTypes => _paymentTypes ??= BrinevexContainer.Resolve<IDocumentService>().GetPaymentTypes()
            .Where(x => x.IsEnabled).OrderBy(x => x.Ordinal).ToList();

        public List<Customer> Customers => _customers ??= Singleton<CustomerFacade>.Instance.GetEnabledCustomers(false, true)?.ToList();

        /// <summary>
        /// The amount of the next payment; when none is entered the payment takes what is left to pay.
        /// </summary>
        public decimal? Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public decimal Total => OrderSummary?.TotalToPay ?? 0;

        public decimal Paid => Payments.Sum(x => x.Amount);

        public decimal Change => Math.Max(0, Paid - Total);

        public void AddPayment(PaymentType paymentType)
        {
            var amount = Amount ?? Total - Paid;

            if (amount > 0)
            {
                Payments.Add(new Payment(paymentType, amount));
            }

            _amount = null;
            OnPropertyChanged(string.Empty);
        }

        public void ClearPayments()
        {
            Payments.Clear();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Reads the order again from the workflow, after a discount, tax or customer step changed it,
        /// and the customers, which a new customer joins.
        /// </summary>
        public void Refresh()
        {
            _order = null;
            _orderSummary = null;
            _customers = null;
            OnPropertyChanged(string.Empty);
        }

        public void SelectCustomer(Customer customer)
        {
            Order.Customer = customer;
            OnContinue("Customer");
        }

        /// <summary>
        /// Hands the payments to the workflow as "PAYMENTS" and continues with "Pay".
        /// </summary>
        public void Pay()
        {
            Executor.Current.SetVariable("PAYMENTS", Payments.ToList());
            OnContinue("Pay");
        }
    }
}
