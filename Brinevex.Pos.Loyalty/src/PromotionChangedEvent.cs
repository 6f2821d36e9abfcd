/*
 * Defines a composite event whose payload carries a promotion plus flags saying whether it was
 * newly added or deleted.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Loyalty.Models;

namespace Brinevex.Pos.Loyalty
{
    public class PromotionChangedEvent : CompositeEvent<PromotionChangedPayload>
    {
    }

    public class PromotionChangedPayload
    {
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }

        public Promotion Promotion { get; set; }
    }
}
