/*
 * Declares a module that depends on Brinevex.Pos.StockControl and, on Initialize, registers a new
 * StockControlService as the container's IStockControlService, so consumers get the
 * database-backed implementation.
 */
using Brinevex.Pos.StockControl.Networking.Services;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.StockControl.Services;

namespace Brinevex.Pos.StockControl.Networking
{
    [Module(Name = "Brinevex.Pos.StockControl.Networking")]
    [ModuleDependency("Brinevex.Pos.StockControl")]
    [MinVersion("1.39.0.0")]
    public class StockControlNetworkingDataModule : IModule
    {
        public void Initialize()
        {
            BrinevexContainer.Register<IStockControlService>(new StockControlService());
        }
    }
}
