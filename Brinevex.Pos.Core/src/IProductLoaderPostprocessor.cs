using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Interface is implemented on plugins that manipulate the product before it gets processed in the app.
    /// An example is stock tracking, it tracks the state with the IsOutOfStock property, so data loader (form service) should
    /// override that property based on AllowSale property.
    /// </summary>
    public interface IProductLoaderPostprocessor : IPlugin
    {
        /// <summary>
        /// Process changes the product in place, before the rest of the application sees it.
        /// </summary>
        void Process(Product product);
    }
}
