using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Base of the order item validators found in the modules; Validate must end in one OnValidate
    /// call.
    /// </summary>
    public abstract class OrderItemValidatorBase : IOrderItemValidator, IPluggable
    {
        public event EventHandler<OrderItemValidationEventArgs> Validated;

        /// <summary>
        /// Whether the same item may be validated again in a repeated round.
        /// </summary>
        public virtual bool AllowMultiple => true;

        public virtual bool AllowRepeatRound => AllowMultiple;

        public virtual bool SkipOnVoid => false;

        public abstract string NotAllowedMessage { get; }

        public virtual void Initialize()
        {
        }

        public abstract void Validate(Order order, OrderItem item);

        protected void OnValidate(bool isValid)
        {
            Validated?.Invoke(this, new OrderItemValidationEventArgs(isValid));
        }
    }
}
