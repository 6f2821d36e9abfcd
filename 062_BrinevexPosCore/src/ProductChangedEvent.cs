using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A product was created, edited or deleted in the back office.
    /// </summary>
    public class ProductChangedEvent : CompositeEvent<ProductChangedPayload>
    {
    }
}
