using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Provides information for Order related events.
    /// </summary>
    public class OrderTotalEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes new instance of <see cref="OrderTotalEventArgs"/>
        /// </summary>
        /// <param name="orderTotal">OrderTotal to use in this event args.</param>
        public OrderTotalEventArgs(OrderTotal orderTotal)
        {
            // Stored as given, with no null check; the property can't be changed afterwards.
            OrderTotal = orderTotal;
        }

        /// <summary>
        /// Gets OrderTotal used in this event args.
        /// </summary>
        public OrderTotal OrderTotal { get; private set; }
    }
}
