/*
 * On initialization, registers one PrintStationService instance in the container as the
 * IPrintStationService, which callers resolve to reach the print station data operations.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations.Pro.Services;

namespace Brinevex.Pos.Print.Stations.Pro
{
    [MinVersion("1.40.1.0")]
    [ModuleDependency("Brinevex.Networking")]
    [ModuleDependency("Brinevex.Pos.Print.Stations")]
    public class PrintStationsProModule : IModule
    {
        #region IModule Members

        public void Initialize()
        {
            Modularity.Infrastructure.BrinevexContainer.Register<IPrintStationService>(new PrintStationService());
        }

        #endregion
    }
}
