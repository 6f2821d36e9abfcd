using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published after a document has been saved.
    /// </summary>
    public class DocumentSavedEvent : CompositeEvent<DocumentPayload>
    {
    }
}
