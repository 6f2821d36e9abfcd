/*
 * Registers the lite print station service when the module initializes.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Lite.Services;

namespace Brinevex.Pos.Print.Stations.Lite
{
    [MinVersion("1.40.1.0")]
    [ModuleDependency("Brinevex.Pos.Print.Stations")]
    public class PrintStationsLiteModule : IModule
    {
        public void Initialize()
        {
            // Creates one PrintStationService here and registers that single instance for
            // IPrintStationService.
            BrinevexContainer.Register<IPrintStationService>(new PrintStationService());
        }
    }
}
