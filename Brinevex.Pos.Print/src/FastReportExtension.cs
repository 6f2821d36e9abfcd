/*
 * Extension methods that prepare a FastReport report before printing. RegisterTranslationData
 * builds a one-row "Labels" table of translated strings and registers it as report data.
 * SetSignature fills or clears the "TextSignature" object depending on licensing, SetFont applies
 * the configured font to every band, and Reload rebuilds a report from its own saved form.
 * GetBands gives SetFont the page bands in a fixed order.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Realm.Client;
using FastReport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace Brinevex.Pos.Print
{
    public static partial class FastReportExtension
    {
        /// <summary>
        /// Prefix placed before each name in Keys when it is looked up for translation.
        /// </summary>
        internal const string KEY_PREFIX = "Print.Labels.";
        internal const string LABELS_DATATABLE_NAME = "Labels";
        internal const string INVOICE_TITLE_COLUMN = "Documents.Invoice";

        /// <summary>
        /// Resolved from the container and enumerated again on every access, so providers added
        /// later are picked up.
        /// </summary>
        private static List<IReportProvider> Providers => BrinevexContainer.Resolve<ItemsLocator>().GetItems<IReportProvider>().ToList();

        /// <summary>
        /// Has no initializer: RegisterTranslationData calls ForEach on it, so it must be assigned
        /// before that method runs.
        /// </summary>
        public static List<string> Keys
        {
            get;
            set;
        }

        public static void RegisterTranslationData(this Report report)
        {
            var table = new DataTable(LABELS_DATATABLE_NAME);

            // Providers returning null are skipped; the remaining label lists are flattened into
            // one list.
            var keys = Providers.Select(x => x.GetTranslationLabels()).Where(x => x != null).SelectMany(x => x).ToList();

            Keys.ForEach((key) =>
            {
                // DataTable column names must be unique, so a name appearing both in Keys and in a
                // provider list makes the second Add throw.
                table.Columns.Add(new DataColumn(key, typeof(string)));
            });

            keys.ForEach((key) =>
            {
                table.Columns.Add(new DataColumn(key, typeof(string)));
            });

            var row = table.NewRow();

            Keys.ForEach((key) =>
            {
                // For example, key "Documents.Invoice" is translated as
                // "Print.Labels.Documents.Invoice".
                row[key] = TranslationService.GetTranslation(KEY_PREFIX + key);
            });

            keys.ForEach((key) =>
            {
                // Provider keys are already full translation keys and are looked up without the
                // prefix.
                row[key] = TranslationService.GetTranslation(key);
            });

            // A configured invoice title replaces the translated one only when it is not blank and
            // the report labels include the invoice title column.
            if (!string.IsNullOrEmpty(Configuration<Config>.Instance.InvoiceSettings.InvoiceTitle?.Trim()) && table.Columns.Contains(INVOICE_TITLE_COLUMN))
            {
                row[INVOICE_TITLE_COLUMN] = Configuration<Config>.Instance.InvoiceSettings.InvoiceTitle;
            }

            table.Rows.Add(row);

            // Reports reach every label through the single row of the "Labels" data source.
            report.RegisterData(table, LABELS_DATATABLE_NAME);
        }

        public static void SetSignature(this Report report)
        {
            // Reports without a TextObject named "TextSignature" are left untouched.
            if (report.FindObject("TextSignature") is TextObject textObject)
            {
                // When any licensed product exists the text is empty, so the styling below is
                // skipped and the object is cleared.
                var textSetting = LicenseManager.AnyLicensedProductExists ? string.Empty : "Created with Brinevex - www.brinevex.com";

                if (!string.IsNullOrEmpty(textSetting))
                {
                    textObject.TextColor = System.Drawing.Color.DarkGray;
                    textObject.FillColor = System.Drawing.Color.Transparent;
                    textObject.Font = new System.Drawing.Font("Arial", 8);
                    textObject.Top = 0;
                    textObject.Left = 0;
                    // Right-to-left layouts turn auto width off and take the first band's width
                    // instead, or 718.2 when the first page has no child objects.
                    textObject.AutoWidth = !TranslationService.IsRightToLeft;

                    if (TranslationService.IsRightToLeft)
                    {
                        textObject.Width = report.Pages[0].ChildObjects.Cast<BandBase>().FirstOrDefault()?.Width ?? 718.2f;
                    }
                }

                textObject.Text = textSetting;
            }
        }

        /// <summary>
        /// Yields the title, page header, page footer, column header and column footer, then the
        /// data bands, then the summary, skipping any fixed band that is null.
        /// </summary>
        public static IEnumerable<BandBase> GetBands(this ReportPage page)
        {
            if (page.ReportTitle != null)
            {
                yield return page.ReportTitle;
            }

            if (page.PageHeader != null)
            {
                yield return page.PageHeader;
            }

            if (page.PageFooter != null)
            {
                yield return page.PageFooter;
            }

            if (page.ColumnHeader != null)
            {
                yield return page.ColumnHeader;
            }

            if (page.ColumnFooter != null)
            {
                yield return page.ColumnFooter;
            }

            foreach (var band in page.Bands.Cast<BandBase>())
            {
                yield return band;
            }

            if (page.ReportSummary != null)
            {
                yield return page.ReportSummary;
            }
        }

        /// <summary>
        /// Nothing changes unless a font is configured. Each band, and each band that is a direct
        /// child of another band, goes through ChangeFontFor.
        /// </summary>
        public static void SetFont(this Report report)
        {
            if (!string.IsNullOrEmpty(Configuration<Config>.Instance.Font))
            {
                foreach (BandBase band in report.Pages.Cast<ReportPage>().SelectMany(x => x.GetBands()))
                {
                    ChangeFontFor(band);

                    foreach (var child in band.ChildObjects)
                    {
                        if (child is BandBase)
                        {
                            ChangeFontFor((BandBase)child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the report to a string and loads it back, rebuilding its objects from the
        /// serialized form.
        /// </summary>
        public static void Reload(this Report report)
        {
            report.LoadFromString(report.SaveToString());
        }
    }
}
