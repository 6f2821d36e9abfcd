/*
 * Registers a LoyaltyService made with its parameterless constructor as the container's
 * ILoyaltyService when the module initializes, after its declared dependency modules.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Loyalty.Local.Services;

namespace Brinevex.Pos.Loyalty.Local
{
    [Module(Name = "Brinevex.Pos.Loyalty.Data")]
    [ModuleDependency("Brinevex.Pos.Loyalty")]
    [ModuleDependency("Brinevex.Storage.Local")]
    public class LoyaltyDataModule : IModule, IPluggable
    {
        /// <summary>
        /// Intializes the module
        /// </summary>
        public void Initialize()
        {
            BrinevexContainer.Register<ILoyaltyService>(new LoyaltyService());
        }
    }
}
