/*
 * Wraps a Payment for editing: PaymentTypes is loaded once per instance with only enabled types,
 * and PaymentType and Amount read and write straight through to the wrapped Payment.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// A payment of a document: its type, among the enabled payment types, and amount.
    /// </summary>
    public class PaymentViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts with an empty payment so the properties can be read before one is assigned.
        /// </summary>
        private Payment _payment = new Payment();

        public List<PaymentType> PaymentTypes { get; } = Singleton<DocumentFacade>.Instance.GetPaymentTypes().Where(x => x.IsEnabled).ToList();

        public Payment Payment
        {
            get { return _payment; }
            set
            {
                _payment = value;
                // An empty name tells bindings that every property changed, so all of them are
                // read again.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The payment's type, as the matching item of PaymentTypes.
        /// </summary>
        public PaymentType PaymentType
        {
            // Matching by Id returns the list's own instance, so a selector shows it as selected;
            // a type with no id or not enabled falls back to the payment's own value.
            get { return PaymentTypes.FirstOrDefault(x => x.Id != null && x.Id.Equals(Payment.PaymentType?.Id)) ?? Payment.PaymentType; }
            set
            {
                Payment.PaymentType = value;
                OnPropertyChanged(nameof(PaymentType));
            }
        }

        public decimal Amount
        {
            get { return Payment.Amount; }
            set
            {
                Payment.Amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }
    }
}
