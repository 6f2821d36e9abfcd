/*
 * Module entry point that, on initialization, sets up the SQLite-backed MRP repository and
 * registers an MrpService built on it as IMrpService in the shared container.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Mrp.Lite.Data;
using Brinevex.Pos.Mrp.Services.Impl;
using Brinevex.Storage.Local;

namespace Brinevex.Pos.Mrp.Lite
{
    [Module(Name = "Brinevex.Pos.Mrp.Lite")]
    [ModuleDependency("Brinevex.Pos.Mrp")]
    [ModuleDependency("Brinevex.Storage.Local")]
    [MinVersion("1.39.0.0")]
    public class MrpDataModule : IModule
    {
        public void Initialize()
        {
            var repository = SQLiteRepositoryInitializer.Init<MrpRepository>();
            BrinevexContainer.Register<Services.IMrpService>(new MrpService(repository));
        }
    }
}
