using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A document being saved, with where it comes from and the messages that handlers of the
    /// save add for the user.
    /// </summary>
    public class DocumentPayload
    {
        public DocumentPayload(Document document, DocumentSource source)
        {
            Document = document;
            Source = source;
        }

        public Document Document { get; }

        public DocumentSource Source { get; }

        public List<MessageDescriptor> Messages { get; } = new List<MessageDescriptor>();

        public void AddMessage(MessageDescriptor message)
        {
            Messages.Add(message);
        }
    }
}
