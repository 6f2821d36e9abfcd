/*
 * Plugin that applies a promotion to one item with its order available.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IPromotionHandler : IPlugin
    {
        void ApplyPromotion(Order order, OrderItem item);
    }
}
