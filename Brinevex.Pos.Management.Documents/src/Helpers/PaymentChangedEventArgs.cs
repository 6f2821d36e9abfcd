/*
 * Mutable event arguments pairing a payment with its edit mode and a cancel flag that handlers can
 * set.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Documents.Helpers
{
    public class PaymentChangedEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        public Payment Payment { get; set; }

        public Pos.Core.EditMode EditMode { get; set; }
    }
}
