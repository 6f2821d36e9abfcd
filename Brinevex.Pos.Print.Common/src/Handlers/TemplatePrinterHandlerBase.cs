using System;
using System.IO;
using System.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Print.Common.Handlers
{
    /// <summary>
    /// Generic template handler for printers.
    /// </summary>
    public abstract class TemplatePrinterHandlerBase : IPrinterHandler
    {
        #region Template

        /// <summary>
        /// Loads the cached template for the current language and fits the first page to the
        /// handler's paper width and the printer's margins.
        /// </summary>
        protected virtual FastReport.Report LoadReport(IPrinter printer, String reportName)
        {
            var fastReport = new FastReport.Report();

            // Load template
            fastReport.LoadFromString(GetReportXml(reportName));

            var page = (FastReport.ReportPage)fastReport.Pages[0];

            // && binds tighter than ||, so any non-zero margin forces a resize even when
            // PaperWidth is 0; in that case the template's page width is kept.
            var paperWidth = PaperWidth > 0 ? PaperWidth : page.PaperWidth;

            if (PaperWidth > 0 && page.PaperWidth != PaperWidth || IsAnyMarginSet(printer))
            {
                // Set page width
                page.PaperWidth = paperWidth;

                // Set page margins.
                page.LeftMargin = printer.Settings.LeftMargin;
                page.RightMargin = printer.Settings.RightMargin;
                page.TopMargin = printer.Settings.TopMargin;
                page.BottomMargin = printer.Settings.BottomMargin;

                // Set band width
                var width = (paperWidth - (printer.Settings.LeftMargin + printer.Settings.RightMargin)) * FastReport.Utils.Units.Millimeters;

                if (page.ReportTitle != null)
                {
                    SetBandWidth(page.ReportTitle, width);
                }

                if (page.PageHeader != null)
                {
                    SetBandWidth(page.PageHeader, width);
                }

                if (page.PageFooter != null)
                {
                    SetBandWidth(page.PageFooter, width);
                }

                // The named bands are also set above because they may not all be reached through
                // Bands; setting a width twice is harmless.
                foreach (var band in page.Bands.Cast<FastReport.BandBase>())
                {
                    SetBandWidth(band, width);
                }

                if (page.ReportSummary != null)
                {
                    SetBandWidth(page.ReportSummary, width);
                }
            }

            return fastReport;
        }

        /// <summary>
        /// Returns true if any of the margins are set
        /// </summary>
        /// <param name="printer">Printer</param>
        /// <returns>true if any of the margins are set</returns>
        private static bool IsAnyMarginSet(IPrinter printer)
        {
            return (printer.Settings.LeftMargin > 0 ||
                    printer.Settings.RightMargin > 0 ||
                    printer.Settings.TopMargin > 0 ||
                    printer.Settings.BottomMargin > 0);
        }

        /// <summary>
        /// Sets the width of the band and all child bands
        /// </summary>
        /// <param name="band">Band</param>
        /// <param name="width">New Width</param>
        private void SetBandWidth(FastReport.BandBase band, float width)
        {
            // Set new width
            band.Width = width;

            // Do child bands
            if (band.Child != null)
            {
                SetBandWidth(band.Child, width);
            }
        }

        /// <summary>
        /// Loads the report xml
        /// </summary>
        /// <param name="reportName">Report Name</param>
        /// <returns>XML of the report</returns>
        private string GetReportXml(string reportName)
        {
            // The cache key includes the language, so switching language loads that language's
            // template instead of reusing another's.
            var key = string.Format("{0}-{1}", ApplicationData.Instance.Language, reportName);

            if (printTemplatesDictionary.ContainsKey(key))
            {
                return printTemplatesDictionary[key];
            }

            // A missing file is not cached, so each later call looks for it again.
            var fileName = Helpers.ReportFileHelper.GetLocalFileName(reportName);

            if (!string.IsNullOrEmpty(fileName))
            {
                var fileData = File.ReadAllText(fileName);

                printTemplatesDictionary.Add(key, fileData);

                return fileData;
            }

            return null;
        }

        #endregion

        #region Abstractions

        protected abstract float PaperWidth { get; }

        #endregion

        #region IPrinterHandler

        public abstract Core.Models.PosPrinterType PrinterType
        {
            get;
        }

        public virtual void Initialize()
        {
            // Nothing to do here.
        }

        #endregion

        #region Cache

        /// <summary>
        /// Static cache shared by all handlers and never cleared, so template files edited while
        /// the program runs are not reloaded.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> printTemplatesDictionary = new System.Collections.Generic.Dictionary<string, string>();

        #endregion
    }
}
