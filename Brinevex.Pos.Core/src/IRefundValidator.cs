/*
 * Plugin that validates a refund from a receipt number and an order, reporting through the
 * Validated event and holding a settable error message.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core
{
    public interface IRefundValidator : IPlugin
    {
        event EventHandler<RefundValidationEventArgs> Validated;
        string ErrorMessage { get; set; }

        void Validate(string receiptNumber, Order order);
    }
}
