/*
 * Defines an event whose payload wraps an order item to add, along with promotion and featured
 * flags.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Events
{
    public class AddOrderItemEvent : CompositeEvent<AddOrderItemEventPayload>
    {
    }

    public class AddOrderItemEventPayload
    {
        public AddOrderItemEventPayload(OrderItem item)
        {
            Item = item;
        }

        public OrderItem Item { get; private set; }
        /// <summary>
        /// Promotion stays allowed unless a publisher clears it.
        /// </summary>
        public bool IsPromotionAllowed { get; set; } = true;
        public bool IsFeatured { get; set; }
    }
}
