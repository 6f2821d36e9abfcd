/*
 * Composite event whose subscribers receive a LoadedReportPayload with the report, its file name
 * and printer.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print
{
    public class ReportLoadedEvent : CompositeEvent<LoadedReportPayload>
    {
    }
}
