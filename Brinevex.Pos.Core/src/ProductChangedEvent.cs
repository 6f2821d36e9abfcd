using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published when a product is created, edited or deleted in management; EditMode tells which.
    /// </summary>
    public class ProductChangedEvent : CompositeEvent<ProductChangedPayload>
    {
    }
}
