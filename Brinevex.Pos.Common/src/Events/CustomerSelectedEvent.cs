using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Published after the order's customer has been set or cleared.
    /// </summary>
    public class CustomerSelectedEvent : CompositeEvent<CustomerSelectedPayload>
    {
    }
}
