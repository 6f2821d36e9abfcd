/*
 * Passes the result of an order item check to event handlers; IsValid cannot change after
 * construction.
 */
using System;

namespace Brinevex.Pos.Core
{
    public class OrderItemValidationEventArgs : EventArgs
    {
        public OrderItemValidationEventArgs(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; }
    }
}
