/*
 * Tells the host that product cost price is handled here while moving-average price is enabled,
 * resolving the service on every read; Initialize does nothing.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.MovingAveragePrice
{
    public class MovingAveragePriceProductCostPriceHandler : IProductCostPriceHandler
    {
        public bool IsHandlingProductCostPrice => BrinevexContainer.Resolve<IMovingAveragePriceService>().IsMovingAveragePriceEnabled;

        public void Initialize()
        {
        }
    }
}
