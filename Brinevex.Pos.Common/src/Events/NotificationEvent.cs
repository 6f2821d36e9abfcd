/*
 * Defines an event that carries a Notification model as its payload.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Events
{
    public class NotificationEvent : CompositeEvent<Notification>
    {
    }
}
