/*
 * Module registered under this assembly's name that depends on the management module; its
 * Initialize does nothing.
 */
namespace Brinevex.Pos.Management.Customers
{
    using Brinevex.Modularity;
    using System.Reflection;

    [Module(Name = "Brinevex.Pos.Management.Customers")]
    [ModuleDependency("Brinevex.Pos.Management")]
    public class CustomerModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
