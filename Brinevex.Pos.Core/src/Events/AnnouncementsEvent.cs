using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core.Events
{
    /// <summary>
    /// Represents a user announcement.
    /// </summary>
    public class AnnouncementsEvent : CompositeEvent<AnnouncementEventPayload>
    {
    }
}
