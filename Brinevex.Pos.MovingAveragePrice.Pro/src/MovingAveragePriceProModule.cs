/*
 * Plugs the moving average price service into the host: on initialization the module registers one
 * new MovingAveragePriceService as the container's IMovingAveragePriceService, so callers that
 * resolve that interface reach the SQL-backed repository.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.MovingAveragePrice.Pro.Services;

namespace Brinevex.Pos.MovingAveragePrice.Pro
{
    /// <summary>
    /// Module description.
    /// </summary>
    [Module(Name = "Brinevex.Pos.MovingAveragePrice.Pro")]
    [ModuleDependency("Brinevex.Pos.MovingAveragePrice")]
    [MinVersion("1.34.0.0")]
    public class MovingAveragePriceProModule : IModule, IPluggable
    {
        /// <summary>
        /// Initializes module.
        /// </summary>
        public void Initialize()
        {
            BrinevexContainer.Register<IMovingAveragePriceService>(new MovingAveragePriceService());
        }
    }
}
