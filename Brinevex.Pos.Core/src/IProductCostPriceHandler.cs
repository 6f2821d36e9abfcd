/*
 * Plugin with a read-only flag telling whether it handles product cost price.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IProductCostPriceHandler : IPlugin
    {
        bool IsHandlingProductCostPrice { get; }
    }
}
