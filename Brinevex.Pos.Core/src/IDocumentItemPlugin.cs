/*
 * A plugin contract that pairs one document item with an untyped value under a common name.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IDocumentItemPlugin : IPlugin
    {
        string CommonName { get; }
        DocumentItem Item { get; set; }
        object Value { get; set; }
    }
}
