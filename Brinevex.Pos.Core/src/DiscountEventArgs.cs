using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A discount about to be applied: to the whole order, to one of its items, or both. A null
    /// discount leaves that part unchanged.
    /// </summary>
    public class DiscountEventArgs : EventArgs
    {
        public Order Order { get; set; }

        public OrderItem Item { get; set; }

        public Discount OrderDiscount { get; set; }

        public Discount ItemDiscount { get; set; }
    }
}
