/*
 * Registers a named module that depends on the management module; its initialization step does
 * nothing.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Management.PaymentTypes
{
    [Module(Name = "Brinevex.Pos.Management.PaymentTypes")]
    [ModuleDependency("Brinevex.Pos.Management")]
    public class PaymentTypesModule : IModule
    {
        #region IPluggable members

        public void Initialize()
        {
        }
        #endregion
    }
}
