/*
 * Plugin holding a settable product; Validate returns a ValidationResult and Save returns a bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IEmbeddedProductPlugin : IPlugin
    {
        Product Product { get; set; }

        bool Save();

        ValidationResult Validate();
    }
}
