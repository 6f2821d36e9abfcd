/*
 * Composite event carrying a PrintDocumentPayload, of the same payload type as PrintDocumentEvent.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print
{
    public class PrintRefundEvent : CompositeEvent<PrintDocumentPayload>
    {
    }
}
