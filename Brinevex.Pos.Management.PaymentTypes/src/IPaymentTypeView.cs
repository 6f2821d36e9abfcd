using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.PaymentTypes
{
    /// <summary>
    /// Editor view for one payment type, resolved from the container by the payment types screen.
    /// </summary>
    public interface IPaymentTypeView
    {
        /// <summary>
        /// Occurs when the payment type is saved or editing is canceled.
        /// </summary>
        event EventHandler<PaymentTypeChangedEventArgs> PaymentTypeChanged;

        EditMode EditMode { get; set; }

        PaymentType PaymentType { get; set; }
    }
}
