/*
 * Event data reporting a payment-type edit's outcome: its edit mode, cancellation flag and
 * resulting payment type.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.PaymentTypes
{
    public class PaymentTypeChangedEventArgs : EventArgs
    {
        public EditMode EditMode { get; set; }
        public bool IsCanceled { get; set; }
        public PaymentType PaymentType { get; set; }
    }
}
