/*
 * Mutable data carrier for BeforePrintEvent, holding the document being printed, its report
 * parameters and the FastReport report object.
 */
using Brinevex.Pos.Core.Models;
using FastReport;
using Report = FastReport.Report;
using System.Collections.Generic;

namespace Brinevex.Pos.Print
{
    public class BeforePrintPayload
    {
        public Document Document { get; set; }

        public Dictionary<string, object> Parameters { get; set; }

        public Report Report { get; set; }
    }
}
