using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published when a payment type is created, edited or deleted; Mode tells which.
    /// </summary>
    public class PaymentTypeChangedEvent : CompositeEvent<PaymentTypeChangedPayload>
    {
    }

    public class PaymentTypeChangedPayload
    {
        public PaymentTypeChangedPayload(PaymentType paymentType)
        {
            PaymentType = paymentType;
        }

        public PaymentType PaymentType { get; }

        public EditMode Mode { get; set; }
    }
}
