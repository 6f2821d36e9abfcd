/*
 * Validates an item within its order and reports through the Validated event. It is not an
 * IPlugin. Three read-only properties give a repeat-round flag, a not-allowed message and a
 * skip-on-void flag.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core
{
    public interface IOrderItemValidator
    {
        event EventHandler<OrderItemValidationEventArgs> Validated;

        bool AllowRepeatRound { get; }

        string NotAllowedMessage { get; }

        bool SkipOnVoid { get; }

        void Validate(Order order, OrderItem item);
    }
}
