/*
 * Registers the price list service when the module starts, backed by a repository that
 * SQLiteRepositoryInitializer creates. The attributes name the module, its two dependencies and
 * the minimum version taken from VersionConstants.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.PriceLists.Lite.Data;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.PriceLists.Services.Impl;
using Brinevex.Storage.Local;

namespace Brinevex.Pos.PriceLists.Lite
{
    [Module(Name = "Brinevex.Pos.PriceLists.Lite")]
    [ModuleDependency("Brinevex.Pos.PriceLists")]
    [ModuleDependency("Brinevex.Storage.Local")]
    [MinVersion(VersionConstants.MIN_VERSION)]
    public class PriceListDataModule : IModule
    {
        static readonly ILogger logger = LoggerFactory.GetLogger<PriceListDataModule>();

        public void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.PriceLists.Lite module");
            // The service is built once here, and that single instance is the one registered.
            BrinevexContainer.Register<IPriceListService>(new PriceListService(SQLiteRepositoryInitializer.Init<PriceListRepository>()));
        }
    }
}
