/*
 * When initialized, registers an MrpService backed by a new MrpRepository as IMrpService in
 * BrinevexContainer. It declares dependencies on the Brinevex.Pos.Mrp and Brinevex.Networking
 * modules.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Mrp.Services.Impl;
using Brinevex.Pos.Mrp.Services;
using Brinevex.Pos.Mrp.Persistence;
using Brinevex.Pos.Mrp.Pro.Data;

namespace Brinevex.Pos.Mrp.Pro
{
    [Module(Name = "Brinevex.Pos.Mrp.Pro")]
    [ModuleDependency("Brinevex.Pos.Mrp")]
    [ModuleDependency("Brinevex.Networking")]
    public class MrpDataModule : IModule, IPluggable
    {
        public void Initialize()
        {
            BrinevexContainer.Register<IMrpService>(new MrpService(new MrpRepository()));
        }
    }
}
