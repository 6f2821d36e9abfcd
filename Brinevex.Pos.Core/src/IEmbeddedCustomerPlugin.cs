/*
 * Plugin holding a settable customer; Validate returns a ValidationResult and Save returns a bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IEmbeddedCustomerPlugin : IPlugin
    {
        Customer Customer { get; set; }


        ValidationResult Validate();
        bool Save();
    }
}
