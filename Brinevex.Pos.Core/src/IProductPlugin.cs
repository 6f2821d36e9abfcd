/*
 * Visual plugin holding a settable product, with Save returning a bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IProductPlugin : IVisualPlugin
    {
        Product Product { get; set; }
        bool Save();
    }
}
