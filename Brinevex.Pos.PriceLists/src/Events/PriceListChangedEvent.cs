/*
 * A CompositeEvent specialized to carry PriceListChangedPayload, adding no members.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.PriceLists.Events
{
    public class PriceListChangedEvent : CompositeEvent<PriceListChangedPayload>
	{
	}
}
