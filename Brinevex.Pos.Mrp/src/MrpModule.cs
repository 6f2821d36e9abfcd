/*
 * Adapts the receipt and invoice report templates to show maximum retail prices. On each report
 * load it maps the file name to a template type and looks for a matching Mrp partial report, using
 * the RTL variant when the path contains an RTL folder. From that partial it copies the item data
 * source into the template, plus the receipt's TotalBeforeDiscount expression or the invoice page
 * header, and marks the payload as changed. Before a receipt prints, it adds a translated Mrp
 * label column to the report's Translation data source.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print;
using FastReport;
using FastReport.Data;
using System.Data;
using System.IO;

namespace Brinevex.Pos.Mrp
{
    [ModuleDependency("Brinevex.Pos.Print")]
    [ModuleDependency("Brinevex.Pos.ReceiptPrinter")]
    [MinVersion(Constants.MIN_VERSION)]
    [Module(Name = "Brinevex.Pos.Mrp")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Mrp\Lang")]
    public partial class MrpModule : LocalizedModule
    {
        /// <summary>
        /// Unknown marks templates that this module leaves untouched.
        /// </summary>
        private enum TemplateType
        {
            Unknown,
            Receipt,
            Invoice
        }

        /// <summary>
        /// These are compared against upper-cased file names without extension, so "Receipt.frx"
        /// and "receipt.frx" both match RECEIPT.
        /// </summary>
        private const string RECEIPT_FILE_NAME = "RECEIPT";
        private const string INVOICE_FILE_NAME = "INVOICE";
        private const string INVOICE_A5_FILE_NAME = "INVOICEA5";

        /// <summary>
        /// Names of text objects in the invoice template; the MRP header and cell are repositioned
        /// using the widths of the tax and discount objects.
        /// </summary>
        private const string TEXT_MRP_HEADER = "TextMrpHeader";
        private const string TEXT_MRP = "TextMrp";
        private const string TEXT_TAX = "TextTax";
        private const string TEXT_DISCOUNT = "TextDiscount";

        public override void Initialize()
        {
            // Load template changes before preview is generated
            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Subscribe(OnReportLoaded);

            EventAggregator.Instance.GetEvent<BeforePrintEvent>().Subscribe(OnBeforePrint);
        }

        private void OnReportLoaded(LoadedReportPayload payload)
        {
            var templateName = Path.GetFileNameWithoutExtension(payload.FileName);

            var templateType = GetTemplateType(templateName);

            if (templateType == TemplateType.Unknown)
            {
                // Unkown template
                return;
            }


            // A path such as "C:\Reports\RTL\Invoice.frx" selects the right-to-left partial, and
            // upper-casing makes the folder check case-insensitive.
            var isRtl = payload.FileName.ToUpper().Contains(@"\RTL\");

            // The partial is resolved as Mrp\<template>.Partial through ReportFileHelper, which
            // also receives the RTL flag.
            var partialFileName = ReportFileHelper.GetLocalFileName(@"Mrp\" + templateName + ".Partial", isRtl);
            if (!File.Exists(partialFileName))
            {
                // Partial file not existing
                return;
            }

            // The partial is loaded from disk on every report load; nothing is cached between
            // loads.
            Report partial = Report.FromFile(partialFileName);

            switch (templateType)
            {
                case TemplateType.Receipt:
                    UpdateReceiptTemplate(payload, partial);
                    break;

                case TemplateType.Invoice:
                    UpdateInvoiceTemplate(payload, partial, isRtl);
                    break;
            }
        }

        private static void UpdateReceiptTemplate(LoadedReportPayload payload, Report partial)
        {
            ReplaceItemsSource(payload, partial, "DataItems");

            // Update total before discount expression
            if (partial.Dictionary.FindObject("TotalBeforeDiscount") is Total sourceTotal)
            {
                // The template's total takes the partial's expression only when both reports
                // define TotalBeforeDiscount as a Total; otherwise it stays as it was.
                if (payload.Report.Dictionary.FindObject("TotalBeforeDiscount") is Total total)
                {
                    total.Expression = sourceTotal.Expression;
                }
            }

            // This is set even when neither object was found, so the report is marked modified
            // whenever a receipt partial exists.
            payload.HasChanges = true;
        }

        /// <summary>
        /// Copies the header of the partial's first page into the template and swaps in the item
        /// source. It then moves the MRP header and cell sideways when the tax or discount column
        /// is switched off in the invoice settings.
        /// </summary>
        private static void UpdateInvoiceTemplate(LoadedReportPayload payload, Report partial, bool isRtl)
        {
            (payload.Report.Pages[0] as ReportPage).PageHeader = (partial.Pages[0] as ReportPage).PageHeader;

            // Update data source
            ReplaceItemsSource(payload, partial, "Data1");

            // For each hidden column, the MRP header and cell shift by that column's width:
            // rightward for left-to-right, leftward for RTL. With Left 400, tax width 60 and
            // discount width 50, both hidden, left-to-right gives 460 and then 510. A missing tax
            // or discount object shifts by 0.
            if (!Configuration<Config>.Instance.InvoiceSettings.TaxColumn ||
                !Configuration<Config>.Instance.InvoiceSettings.DiscountColumn)
            {
                // Update offsets
                var textMrpHeader = payload.Report.FindObject(TEXT_MRP_HEADER) as TextObject;
                var textMrp = payload.Report.FindObject(TEXT_MRP) as TextObject;
                if (!Configuration<Config>.Instance.InvoiceSettings.TaxColumn)
                {
                    var textTax = payload.Report.FindObject(TEXT_TAX) as TextObject;
                    if (isRtl)
                    {
                        // Header and cell both take the cell's new Left, so the header is aligned
                        // to the cell even if the two differed before.
                        textMrpHeader.Left = textMrp.Left = textMrp.Left - (textTax != null ? textTax.Width : 0);
                    }
                    else
                    {
                        textMrpHeader.Left = textMrp.Left = textMrp.Left + (textTax != null ? textTax.Width : 0);
                    }
                }

                if (!Configuration<Config>.Instance.InvoiceSettings.DiscountColumn)
                {
                    var textDiscount = payload.Report.FindObject(TEXT_DISCOUNT) as TextObject;
                    if (isRtl)
                    {
                        textMrpHeader.Left = textMrp.Left = textMrp.Left - (textDiscount != null ? textDiscount.Width : 0);
                    }
                    else
                    {
                        textMrpHeader.Left = textMrp.Left = textMrp.Left + (textDiscount != null ? textDiscount.Width : 0);
                    }
                }
            }

            payload.HasChanges = true;
        }

        /// <summary>
        /// The template's item band takes the partial's data source, which holds the MRP column.
        /// </summary>
        private static void ReplaceItemsSource(LoadedReportPayload payload, Report partial, string dataBandName)
        {
            // Does nothing unless both reports hold a DataBand with this name.
            if (partial.FindObject(dataBandName) is DataBand source && payload.Report.FindObject(dataBandName) is DataBand band)
            {
                band.DataSource = source.DataSource;
            }
        }

        private TemplateType GetTemplateType(string templateName)
        {
            // "InvoiceA5" upper-cases to INVOICEA5 and maps to Invoice, while any name outside the
            // three constants is Unknown.
            switch (templateName.ToUpperInvariant())
            {
                case RECEIPT_FILE_NAME:
                    return TemplateType.Receipt;

                case INVOICE_FILE_NAME:
                case INVOICE_A5_FILE_NAME:
                    return TemplateType.Invoice;

                default:
                    return TemplateType.Unknown;
            }
        }

        private void OnBeforePrint(BeforePrintPayload payload)
        {
            var templateName = Path.GetFileNameWithoutExtension(payload.Report.FileName);

            var templateType = GetTemplateType(templateName);
            // Only receipts get the label; invoices and unknown templates print as loaded.
            if (TemplateType.Receipt == templateType)
            {
                AddReceiptLabel(payload);
            }
        }

        private static void AddReceiptLabel(BeforePrintPayload payload)
        {
            // Skipped when the report has no TableDataSource named Translation.
            if (payload.Report.FindObject("Translation") is TableDataSource translationSource)
            {
                translationSource.Table.Columns.Add(new DataColumn("Mrp", typeof(string)));
                // Writes into the first row, so the Translation table must already hold at least
                // one row.
                translationSource.Table.Rows[0]["Mrp"] = TranslationService.GetTranslation("Mrp.Receipt.Labels.Mrp");

                translationSource.RefreshTable();
            }
        }
    }
}
