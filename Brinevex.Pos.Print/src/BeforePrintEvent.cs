/*
 * Composite event whose subscribers receive a BeforePrintPayload with the document, parameters and
 * report.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print
{
    public class BeforePrintEvent : CompositeEvent<BeforePrintPayload>
    {
    }
}
