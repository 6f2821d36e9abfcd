/*
 * Sets up the price list feature when the module starts. Initialize builds a PriceListRepository
 * and registers a PriceListService over it as the IPriceListService in BrinevexContainer. The
 * attributes give the module's name, the modules it depends on and its minimum version.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.PriceLists.Persistence;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.PriceLists.Services.Impl;

namespace Brinevex.Pos.PriceLists.Pro
{
    [Module(Name = "Brinevex.Pos.PriceLists.Pro")]
    [ModuleDependency("Brinevex.Pos.PriceLists")]
    [ModuleDependency("Brinevex.Networking")]
    [MinVersion(VersionConstants.MIN_VERSION)]
    public class PriceListDataModule : IModule, IPluggable
    {
        public void Initialize()
        {
            IPriceListRepository priceListRepository = new Data.PriceListRepository();

            BrinevexContainer.Register<IPriceListService>(new PriceListService(priceListRepository));
        }
    }
}
