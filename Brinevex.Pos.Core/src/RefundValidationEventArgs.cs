/*
 * Carries the outcome of a refund validation check to event handlers, as one read-only flag.
 */
using System;

namespace Brinevex.Pos.Core
{
    public class RefundValidationEventArgs : EventArgs
    {
        public RefundValidationEventArgs(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; }
    }
}
