using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published after a product's cost price changed and the product was saved.
    /// </summary>
    public class CostPriceChangedEvent : CompositeEvent<CostPricePayload>
    {
    }

    public class CostPricePayload
    {
        public CostPricePayload(Product product)
        {
            Product = product;
        }

        public Product Product { get; }
    }
}
