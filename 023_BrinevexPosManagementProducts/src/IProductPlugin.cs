using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// Contract for a visual plugin that edits one product and saves it on request.
    /// </summary>
    public interface IProductPlugin : IVisualPlugin
    {
        Product Product { get; set; }

        bool Save();
    }
}
