/*
 * Plugin that processes a single order item with its whole order available.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IOrderItemPreprocessor : IPlugin
    {
        void Process(Order order, OrderItem item);
    }
}
