/*
 * Composite event whose subscribers receive a PrintDocumentPayload naming the document to print.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print
{
    public class PrintDocumentEvent : CompositeEvent<PrintDocumentPayload>
    {
    }
}
