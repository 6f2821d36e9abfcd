/*
 * Registers the local stock-control services with the container: when Initialize runs, it creates
 * one StockControlService and one StockService and registers each under its interface.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.StockControl;
using Brinevex.Pos.StockControl.Local.Services;
using Brinevex.Pos.StockControl.Services;

namespace Brinevex.Pos.StockControl.Local
{
    /// <summary>
    /// The module name is shown with its two dependencies, StockControl and Storage.Local, and its
    /// minimum version of 1.39.0.0.
    /// </summary>
    [Module(Name = "Brinevex.Pos.StockControl.Local")]
    [ModuleDependency("Brinevex.Pos.StockControl")]
    [ModuleDependency("Brinevex.Storage.Local")]
    [MinVersion("1.39.0.0")]
    public class StockControlLocalDataModule : IModule, IPluggable
    {
        /// <summary>
        /// Registers a single shared service instance, so every consumer of IStockControlService
        /// uses the same repository.
        /// </summary>
        public void Initialize()
        {
            BrinevexContainer.Register<IStockControlService>(new StockControlService());
            BrinevexContainer.Register<IStockService>(new StockService());
        }
    }
}
