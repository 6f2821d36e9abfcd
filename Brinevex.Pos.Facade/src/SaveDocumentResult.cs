using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade
{
    /// <summary>
    /// Outcome of saving a document: the error that stopped it, or the messages the save produced.
    /// </summary>
    public class SaveDocumentResult
    {
        public Exception Error { get; set; }

        public List<MessageDescriptor> Messages { get; set; }

        public bool HasErrors => Error != null;
    }
}
