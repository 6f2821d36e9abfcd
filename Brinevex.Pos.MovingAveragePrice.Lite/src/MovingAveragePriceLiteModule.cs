/*
 * On initialization the module puts one MovingAveragePriceService into the container as
 * IMovingAveragePriceService, and this module depends on the Brinevex.Pos.MovingAveragePrice
 * module.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.MovingAveragePrice.Lite.Services;

namespace Brinevex.Pos.MovingAveragePrice.Lite
{
    [Module(Name = "Brinevex.Pos.MovingAveragePrice.Lite")]
    [ModuleDependency("Brinevex.Pos.MovingAveragePrice")]
    [MinVersion("1.36.0.1")]
    public class MovingAveragePriceLiteModule : IModule, IPluggable
    {
        public void Initialize()
        {
            // Register moving average price service
            BrinevexContainer.Register<IMovingAveragePriceService>(new MovingAveragePriceService());
        }
    }
}
