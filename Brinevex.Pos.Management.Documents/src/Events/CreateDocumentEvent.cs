/*
 * Composite event whose payload carries only a settable DocumentType.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class CreateDocumentEvent : CompositeEvent<CreateDocumentPayload>
    {
    }

    public class CreateDocumentPayload
    {
        public DocumentType DocumentType { get; set; }
    }
}
