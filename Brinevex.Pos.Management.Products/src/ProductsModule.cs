/*
 * Declares a module that depends on the management module and does no work when it is initialized.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Management.Products
{
    [Module(Name = "Brinevex.Pos.Management.Products")]
    [ModuleDependency("Brinevex.Pos.Management")]
    public class ProductsModule : IModule
    {
        public void Initialize()
        {

        }
    }
}
