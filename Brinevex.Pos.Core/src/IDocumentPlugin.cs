/*
 * An obsolete document plugin contract that reports whether items, the cart discount and the
 * document date may be edited, plus a notification.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    [System.Obsolete("Use IDocumentReadOnlyPlugin")]
    public interface IDocumentPlugin : IPlugin
    {
        Document Document { get; set; }
        bool CanEditItems { get; }
        bool CanEditCartDiscount { get; }
        bool CanEditDocumentDate { get; }

        string Notification { get; }
    }
}
