/*
 * Event arguments wrapping one document, which is fixed at construction because its setter is
 * private.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(Pos.Core.Models.Document document)
        {
            this.Document = document;
        }
        public Pos.Core.Models.Document Document { get; private set; }
    }
}
