/*
 * Payload for PrintDocumentEvent and PrintRefundEvent: the document plus an IsHandled flag, false
 * until a handler sets it.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print
{
    public class PrintDocumentPayload
    {
        public PrintDocumentPayload()
        {
        }

        public PrintDocumentPayload(Document documnt)
        {
            this.Document = documnt;
        }

        public Document Document { get; set; }

        public bool IsHandled { get; set; }
    }
}
