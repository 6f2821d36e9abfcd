/*
 * A plugin contract that holds a document, reports whether it is read-only, and gives a
 * notification.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IDocumentReadOnlyPlugin : IPlugin
    {
        Document Document { get; set; }
        bool IsReadOnly { get; }
        string Notification { get; }
    }
}
