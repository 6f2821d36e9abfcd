using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// What to print or export: the report template, its parameters and data, and where it goes.
    /// </summary>
    public class PrintPayload
    {
        /// <summary>
        /// Template file to load.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Name of the print job; for documents, their number.
        /// </summary>
        public string ReportName { get; set; }

        public Document Document { get; set; }

        public Dictionary<string, object> Parameters { get; set; }

        public DataSet Data { get; set; }

        /// <summary>
        /// Name the data is registered under; the data set's own name when null.
        /// </summary>
        public string DataName { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The print dialog is shown when no printer is named.
        /// </summary>
        public string PrinterName { get; set; }

        public int NumberOfCopies { get; set; }

        public bool ShowPrintDialog { get; set; }

        /// <summary>
        /// Replaces the template's fonts with the program's; callers that print with the
        /// template's own fonts set it to false.
        /// </summary>
        public bool OverrideFont { get; set; } = true;

        /// <summary>
        /// File an export is written to.
        /// </summary>
        public string Destination { get; set; }

        public ExportType ExportType { get; set; }

        public bool ExportDataOnly { get; set; }
    }
}
