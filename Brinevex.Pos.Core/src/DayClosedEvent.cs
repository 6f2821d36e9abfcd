using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published after the business day has been closed.
    /// </summary>
    public class DayClosedEvent : CompositeEvent<DayCloseEvenPayload>
    {
    }
}
