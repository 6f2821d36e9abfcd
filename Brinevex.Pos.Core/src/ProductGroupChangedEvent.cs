using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A product group was created, edited or deleted in the back office.
    /// </summary>
    public class ProductGroupChangedEvent : CompositeEvent<ProductGroupChangedPayload>
    {
    }
}
