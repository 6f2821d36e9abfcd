/*
 * Order-change event that carries OrderChangedPayload and adds nothing to CompositeEvent.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core.Events
{
    public class OrderChangedEvent : CompositeEvent<OrderChangedPayload>
    {
    }
}
