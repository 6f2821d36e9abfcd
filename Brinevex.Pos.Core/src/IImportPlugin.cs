/*
 * Visual plugin whose Import call returns a ProductsImportResult.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models.Import;

namespace Brinevex.Pos.Core
{
    public interface IImportPlugin : IVisualPlugin
    {
        ProductsImportResult Import();
    }
}
