/*
 * Payload of ReportLoadedEvent pairing a loaded FastReport report with its file name and,
 * optionally, the printer it is meant for.
 */
using Brinevex.Pos.Core;
using System;
using FastReport;

namespace Brinevex.Pos.Print
{
    public class LoadedReportPayload
    {
        /// <summary>
        /// Throws ArgumentNullException for a null file name or report; the printer stays null
        /// unless the other constructor is used.
        /// </summary>
        public LoadedReportPayload(string fileName, Report report)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            Report = report ?? throw new ArgumentNullException(nameof(report));
        }

        public LoadedReportPayload(string fileName, Report report, IPrinter printer) : this(fileName, report)
        {
            Printer = printer;
        }

        public string FileName { get; set; }

        public Report Report { get; set; }

        public IPrinter Printer { get; set; }

        /// <summary>
        /// Settable flag, false until a handler sets it.
        /// </summary>
        public bool HasChanges { get; set; }
    }
}
