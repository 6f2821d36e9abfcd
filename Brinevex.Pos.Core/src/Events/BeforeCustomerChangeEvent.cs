using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core.Events
{
    /// <summary>
    /// Customer event before change, specifies whether the event will be further processed.
    /// </summary>
    public class BeforeCustomerChangeEvent : CompositeEvent<DocumentPayload>
    {
    }
}
