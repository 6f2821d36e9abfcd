/*
 * Loads FastReport templates from disk and fits them to a printer: page width and margins, band
 * widths, auto-size table columns and fonts. Two static dictionaries, shared by every handler
 * instance, cache the raw template text and the fitted report per file name. Each constructed
 * handler subscribes to SettingsChangedEvent, which empties the fitted-report cache so that the
 * next load picks up new settings. ReportLoadedEvent lets other code alter a freshly loaded report
 * before it is fitted and cached.
 */
using Brinevex.Common.Helpers;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using FastReport;
using Report = FastReport.Report;
using FastReport.Table;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brinevex.Pos.Print.Handlers
{
    public abstract partial class TemplatePrinterHandlerBase : IPrinterHandler
    {
        private static Dictionary<string, string> printTemplatesDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Fitted report XML is keyed only by file name, so a cached entry keeps the settings of
        /// the printer that first loaded it until ClearCachedReports runs.
        /// </summary>
        private static Dictionary<string, string> preparedReportsDictionary = new Dictionary<string, string>();

        public abstract PosPrinterType PrinterType { get; }

        /// <summary>
        /// Measured in millimetres: LoadReport assigns it to page widths and multiplies it by
        /// Units.Millimeters for band widths. A value of zero or less leaves pages unchanged.
        /// </summary>
        protected abstract float PaperWidth { get; }

        protected virtual bool IsRightToLeft { get; } = false;


        private const string TABLE_AUTO_SIZE_TAG = "auto-size";

        public TemplatePrinterHandlerBase()
        {
            EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);
        }

        private void OnSettingsChanged(SettingsChangedPayload obj)
        {
            ClearCachedReports();
        }

        /// <summary>
        /// A null or empty key empties the whole fitted-report cache; otherwise only that file's
        /// entry is removed, and a missing key does nothing. Raw template text is kept.
        /// </summary>
        protected void ClearCachedReports(string key = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                preparedReportsDictionary.Clear();
            }
            else
            {
                if (preparedReportsDictionary.ContainsKey(key))
                    preparedReportsDictionary.Remove(key);
            }
        }

        protected virtual FastReport.Report LoadReport(string fileName, IPrinter printer)
        {
            if (preparedReportsDictionary.ContainsKey(fileName))
            {
                // A cache hit rebuilds the report from saved XML, skipping ReportLoadedEvent, the
                // write to printer.Settings.PaperWidth and all fitting.
                var preparedReport = FastReport.Report.FromString(preparedReportsDictionary[fileName]);

                // Set filename, this makes FastReport use that, instead of default path (assembly exe)
                preparedReport.FileName = fileName;

                return preparedReport;
            }

            var report = new Report();

            var text = GetReportXml(fileName);

            report.LoadFromString(text);

            // Set filename, this makes FastReport use that, instead of default path (assembly exe)
            report.FileName = fileName;

            // The cast truncates, so a width of 79.5 is stored as 79.
            printer.Settings.PaperWidth = (int)PaperWidth;

            var payload = new LoadedReportPayload(fileName, report, printer);

            EventAggregator.Instance
                .GetEvent<ReportLoadedEvent>()
                .Publish(payload);

            // A subscriber that changed the report sets HasChanges, and Reload is then called
            // before fitting.
            if (payload.HasChanges)
            {
                report.Reload();
            }

            // Custom margins
            bool anyMargins = IsAnyMarginSet(printer);

            // Stays null unless a page is resized. Because it is declared outside the loop, a
            // value set for one page also sets band widths on later pages. Example: PaperWidth 80
            // with margins 5 and 5 gives (80 - 10) * Units.Millimeters.
            float? width = null;

            foreach (ReportPage page in report.Pages)
            {
                // Pages are refitted when their width differs from PaperWidth or when any margin
                // is positive, since margins alone also change the band width.
                if (PaperWidth > 0 && (page.PaperWidth != PaperWidth || anyMargins))
                {
                    page.PaperWidth = PaperWidth;
                    // Also set page margins
                    page.LeftMargin = printer.Settings.LeftMargin;
                    page.RightMargin = printer.Settings.RightMargin;
                    page.TopMargin = printer.Settings.TopMargin;
                    page.BottomMargin = printer.Settings.BottomMargin;

                    width = (PaperWidth - (printer.Settings.LeftMargin + printer.Settings.RightMargin)) * FastReport.Utils.Units.Millimeters;
                }

                // Set band width and font to whole report
                foreach (var band in page.GetBands())
                {
                    SetBandWidthAndFont(band, width, StringHelper.TrimToNull(printer.Settings.FontName), printer.Settings.FontSizePercent);
                }
            }

            // we add prepared report to cache
            preparedReportsDictionary.Add(fileName, report.SaveToString());

            return report;
        }

        private static bool IsAnyMarginSet(IPrinter printer)
        {
            return printer.Settings.LeftMargin > 0 ||
                printer.Settings.RightMargin > 0 ||
                printer.Settings.TopMargin > 0 ||
                printer.Settings.BottomMargin > 0;
        }

        private void SetBandWidthAndFont(BandBase band, float? width, string fontName, float fontSizePercent)
        {
            if (width.HasValue)
            {
                band.Width = width.Value;

                foreach (var item in band.ChildObjects.Cast<object>().Where(x => x is TableObject && ((TableObject)x).Tag == TABLE_AUTO_SIZE_TAG).Cast<TableObject>())
                {
                    foreach (TableColumn tableColumn in item.Columns.Cast<TableColumn>())
                    {
                        // Columns keep their share of the table: with a table 200 wide, a column
                        // 50 wide and a new width of 300, the column becomes 75.
                        tableColumn.Width = (width.Value * tableColumn.Width) / item.Width;
                    }
                }
            }

            // Fonts are touched only when the size percent is not 100 or a font name is set.
            if (fontSizePercent != 100f || !string.IsNullOrEmpty(fontName))
            {
                SetFontSize(band, fontName, fontSizePercent);
            }

            foreach (var item in band.ChildObjects)
            {
                if (item is BandBase)
                {
                    SetBandWidthAndFont((BandBase)item, width, fontName, fontSizePercent);
                }
            }
        }

        /// <summary>
        /// Each path is read from disk once; later calls return the stored text, and an empty file
        /// name returns null.
        /// </summary>
        private string GetReportXml(string fileName)
        {
            if (printTemplatesDictionary.ContainsKey(fileName))
            {
                return printTemplatesDictionary[fileName];
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                var text = File.ReadAllText(fileName);

                printTemplatesDictionary.Add(fileName, text);

                return text;
            }

            return null;
        }

        public virtual void Initialize()
        {

        }
    }
}
