/*
 * Visual plugin holding a settable product group; Validate gives a bool and message, Save a bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IProductGroupPlugin : IVisualPlugin
    {
        ProductGroup ProductGroup { get; set; }

        bool Validate(out string message);
        bool Save();
    }
}
