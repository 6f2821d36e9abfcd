using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Provides information for Order related events.
    /// </summary>
    public class OrderEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes new instance of <see cref="OrderEventArgs"/>
        /// </summary>
        /// <param name="order">Order to use in this event args.</param>
        public OrderEventArgs(Order order)
        {
            // Stored as given, with no null check.
            Order = order;
        }

        /// <summary>
        /// Gets order used in this event args.
        /// </summary>
        public Order Order { get; private set; }
    }
}
