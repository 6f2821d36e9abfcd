using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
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
    }
}
