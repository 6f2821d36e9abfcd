using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Documents.Events;
using System;

namespace Brinevex.Pos.Management.Documents
{
    /// <summary>
    /// An open document in its own tab of the documents screen.
    /// </summary>
    public interface IDocumentView
    {
        event EventHandler<DocumentEventArgs> PrintPreview;

        event EventHandler<DocumentEventArgs> CreateDocumentReference;

        Document Document { get; }

        bool HasChanges { get; }

        bool Save();

        /// <summary>
        /// False when the document keeps its tab open.
        /// </summary>
        bool Close();
    }
}
