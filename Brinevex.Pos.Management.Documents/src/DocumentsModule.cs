/*
 * Declares the documents management module by name, with dependencies on the management and
 * products modules; Initialize is empty, so loading it runs no setup code.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;


namespace Brinevex.Pos.Management.Documents
{
    [Module(Name = "Brinevex.Pos.Management.Documents")]
    [ModuleDependency("Brinevex.Pos.Management")]
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    public class DocumentsModule : IModule, IPluggable
    {
        public void Initialize()
        {
        }
    }
}
