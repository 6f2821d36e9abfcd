using Brinevex.Pos.Core;
using Brinevex.Modularity;
using Brinevex.Pos.CashRegisters.Views;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Management.Core;

namespace Brinevex.Pos.CashRegisters
{
    /// <summary>
    /// Module that represents cash register 
    /// </summary>
    [Brinevex.Modularity.Module(Name = "Brinevex.Pos.CashRegisters")]
    [LocalizedAssemblyLocation("Modules\\Brinevex.Pos.CashRegisters\\Lang")]
    [ModuleDependency("Brinevex.Pos.Management")]
    [ModuleDependency("Brinevex.Networking")]
    public class CashRegistersModule : LocalizedModule
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
        }
    }
}
