/*
 * Event type whose subscribers receive a PluginsUpdatePayload listing updates.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    public class PluginsUpdateEvent : CompositeEvent<PluginsUpdatePayload>
    {
    }
}
