/*
 * Composite event payload holding a document and three flags; the default delete-completion
 * handler sets IsDeleted and IsCanceled as opposites and leaves IsDoneEditing false.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class DocumentChangedEvent : CompositeEvent<DocumentChangedPayload>
    {
    }

    public class DocumentChangedPayload
    {
        public Document Document { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsDoneEditing { get; set; }
    }
}
