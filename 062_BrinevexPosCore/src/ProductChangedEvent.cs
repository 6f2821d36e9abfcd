using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published when a product is created, edited or deleted in management; EditMode tells which.
    /// </summary>
    public class ProductChangedEvent : CompositeEvent<ProductChangedPayload>
    {
    }

    public class ProductChangedPayload
    {
        public Product Product { get; set; }

        public EditMode EditMode { get; set; }
    }

    /// <summary>
    /// Published when a product group is created, edited or deleted in management.
    /// </summary>
    public class ProductGroupChangedEvent : CompositeEvent<ProductGroupChangedPayload>
    {
    }

    public class ProductGroupChangedPayload
    {
        public ProductGroup ProductGroup { get; set; }

        public EditMode EditMode { get; set; }
    }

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
