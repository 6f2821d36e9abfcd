/*
 * Prints point-of-sale documents in two ways: plain-text slips built line by line in a
 * StringBuilder and sent to an IPrinter looked up by operation name, and FastReport templates that
 * are loaded, filled with parameters and data, then printed or exported to PDF or Excel. Kitchen
 * tickets, estimates, shift reports, test pages and credit notes go to a printer handler picked by
 * the printer's type. Every template path goes through LoadReportWithParametersAndData, which
 * publishes ReportLoadedEvent and BeforePrintEvent so subscribers can adjust the report first.
 * Cash receipts and refunds publish an event first and stop if a subscriber marks it handled.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using FastReport;
using Report = FastReport.Report;
using FastReport.Export;
using FastReport.Export.OoXML;
using FastReport.Export.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Brinevex.Pos.Print.Services
{
    public class PrintService : IPrintService
    {
        /// <summary>
        /// One logger for the class, keyed by the declaring type found through reflection, so its
        /// entries carry this type's name.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Substring looked for in band tags; because the check uses Contains, a tag can hold other
        /// text as well and still mark the band for removal from data-only Excel exports.
        /// </summary>
        private const string NO_EXCEL_EXPORT_TAG = "no-excel";
        /// <summary>
        /// Document category id that GetPayload compares against; only documents in this category
        /// get the invoice settings parameters.
        /// </summary>
        private const int DOCUMENT_CATEGORY_SALE = 2;

        /// <summary>
        /// Uses the local clock, not the session business day, so the closed-by footer shows when
        /// the slip was actually printed.
        /// </summary>
        private static string GetDateAndTimeString()
        {
            return string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
        }

        /// <summary>
        /// Slips show the session's business day rather than today's date, so a day closed after
        /// midnight still prints the day being closed.
        /// </summary>
        private static string GetBusinessDateString()
        {
            return Session.BusinessDay.ToShortDateString();
        }

        /// <summary>
        /// Appends the closing block: a "closed by" label, a blank line and an underline left for a
        /// signature, the current session user's full name centred in parentheses, the print
        /// timestamp and a final '=' separator.
        /// </summary>
        private static void AddClosedByUserAndTimeText(IPrinter printer, StringBuilder builder)
        {
            builder.AppendLine(string.Format("{0}:", TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy")));
            builder.AppendLine();
            builder.AppendLine(printer.Separator('_'));
            builder.AppendLine(printer.CenteredText(string.Format("( {0} )", Session.Get<User>().FullName)));
            builder.AppendLine();
            builder.AppendLine(GetDateAndTimeString());
            builder.AppendLine(printer.Separator('='));
        }

        /// <summary>
        /// Pads so the amount ends at the paper's right edge. Example: width 32, name "Cash" takes
        /// 5 columns with its colon, amount "125.50" takes 6, so fill is 32 - 5 - 6 = 21 spaces and
        /// the line is exactly 32 wide. When fill is zero or negative no spaces are added and the
        /// line runs past the paper width.
        /// </summary>
        private static string GetPaymentLine(Payment payment, IPrinter printer)
        {
            var amountString = payment.Amount.ToString("N2");
            var fill = printer.Settings.PaperWidth - (payment.PaymentType.Name.Length + 1) - amountString.Length;

            return string.Format("{0}:{1}{2}", payment.PaymentType.Name, fill > 0 ? new string(' ', fill) : string.Empty, amountString);
        }

        /// <summary>
        /// Same right alignment as GetPaymentLine for any two strings: str2 is pushed to the right
        /// edge, and when both together are wider than the paper they are simply joined with no
        /// gap.
        /// </summary>
        private static string AddSpaces(IPrinter printer, string str1, string str2)
        {
            var fill = printer.Settings.PaperWidth - str1.Length - str2.Length;

            return string.Format("{0}{1}{2}", str1, fill > 0 ? new string(' ', fill) : string.Empty, str2);
        }

        /// <summary>
        /// Order matters: the template is loaded and announced, reloaded if a subscriber flags
        /// changes, then BeforePrintEvent is raised, and only after that are payload parameters and
        /// data applied. A parameter a subscriber sets on the report under the same name is
        /// therefore overwritten by the payload's value.
        /// </summary>
        private static void LoadReportWithParametersAndData(Report report, PrintPayload payload)
        {
            // With no file name nothing is loaded, so the report keeps whatever template the
            // caller already put into the Report instance passed in.
            if (!string.IsNullOrEmpty(payload.FileName))
            {
                report.Load(payload.FileName);

                var loadedEvent = new LoadedReportPayload(payload.FileName, report);
                EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Publish(loadedEvent);

                // HasChanges is set by a subscriber to the loaded event; the report is reloaded
                // only when one asks for it.
                if (loadedEvent.HasChanges)
                {
                    report.Reload();
                }
            }

            EventAggregator.Instance.GetEvent<BeforePrintEvent>().Publish(new BeforePrintPayload

            {
                Document = payload.Document,
                Parameters = payload.Parameters,
                Report = report
            });

            // Parameters are optional; a null dictionary leaves the template's own parameter
            // defaults in place.
            if (payload.Parameters != null)
            {
                foreach (var parameter in payload.Parameters)
                {
                    report.SetParameterValue(parameter.Key, parameter.Value);
                }
            }

            if (payload.Data != null)
            {
                // The registration name falls back to the DataSet's own name when the payload
                // gives none.
                report.RegisterData(payload.Data, payload.DataName ?? payload.Data.DataSetName);
            }

            report.RegisterTranslationData();

            // The font override is applied only when the payload asks for it, whereas the
            // signature step runs for every report.
            if (payload.OverrideFont)
            {
                report.SetFont();
            }
            report.SetSignature();
        }

        /// <summary>
        /// Loads the report, applies printer settings from the payload and prints it inside an
        /// EnvironmentSettings scope that is disposed afterwards. The DatabaseLogin handler lets
        /// the template's data connection use the payload's connection string instead of the one
        /// stored in the template.
        /// </summary>
        private static void PrintPrepared(PrintPayload payload, Report report)
        {
            using (var es = new EnvironmentSettings())
            {
                DatabaseLoginEventHandler databaseLoginHandler = null;

                // Turns off FastReport's progress window for this print.
                es.ReportSettings.ShowProgress = false;
                
                LoadReportWithParametersAndData(report, payload);

                if (!string.IsNullOrEmpty(payload.PrinterName))
                {
                    report.PrintSettings.Printer = payload.PrinterName;
                }

                // Copies are set only for one or more, so 0 or a negative count keeps the copy
                // count saved in the template.
                if (payload.NumberOfCopies >= 1)
                {
                    report.PrintSettings.Copies = payload.NumberOfCopies;
                }

                // A dialog is forced when no printer is named, since FastReport would otherwise
                // need a target; GetPayload sets ShowPrintDialog to false when printer settings
                // are given.
                report.PrintSettings.ShowDialog = string.IsNullOrEmpty(payload.PrinterName) || payload.ShowPrintDialog;

                // Falls back to "document" when the payload has no report name, e.g. when the
                // document number was null.
                report.ReportInfo.Name = payload.ReportName ?? "document";

                try
                {
                    // The lambda reads payload.ConnectionString at login time, and an empty value
                    // leaves the connection string from the template unchanged.
                    databaseLoginHandler = (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(payload.ConnectionString))
                        {
                            e.ConnectionString = payload.ConnectionString;
                        }
                    };

                    es.DatabaseLogin += databaseLoginHandler;
                    report.Print();
                }
                finally
                {
                    // Unsubscribing in finally keeps the handler from staying attached to the
                    // environment settings when Print throws.
                    es.DatabaseLogin -= databaseLoginHandler;
                }
            }
        }

        /// <summary>
        /// Maps the export type to a FastReport exporter; any value other than Pdf or Excel falls
        /// back to PDF with embedded fonts. The Excel exporter is created with Seamless set.
        /// </summary>
        private static ExportBase GetExport(ExportType exportType)
        {
            switch (exportType)
            {
                case ExportType.Pdf:
                    return new PDFExport { EmbeddingFonts = true };
                case ExportType.Excel:
                    return new Excel2007Export { Seamless = true };
                default:
                    return new PDFExport() { EmbeddingFonts = true };
            }
        }

        /// <summary>
        /// Builds the payload for a document's template. document must not be null: its Id and
        /// DocumentType are read directly, even though the report name uses a null-conditional.
        /// Every payload gets an "Id" parameter, so templates can select the document by it.
        /// </summary>
        private PrintPayload GetPayload(Document document, string templateFileName, PosPrinterSettings settings)
        {
            var payload = new PrintPayload
            {
                FileName = templateFileName,
                ReportName = document?.Number,
                ConnectionString = GetConnectionString(),
                Parameters = new Dictionary<string, object>
                {
                    { "Id", document.Id }
                },
                Document = document
            };

            var categoryId = 0;
            // Parses the category id through its string form so any numeric id type can be
            // compared with DOCUMENT_CATEGORY_SALE. If parsing fails, categoryId stays 0 and no invoice
            // settings are added.
            int.TryParse(document.DocumentType.DocumentCategory.Id.ToString(), out categoryId);

            // Only sale documents get the invoice layout switches from configuration.
            // OutstandingBalance is converted to 1 or 0 while the other settings are passed as
            // they are.
            if (categoryId == DOCUMENT_CATEGORY_SALE)
            {
                payload.Parameters["PrintTaxColumn"] = Configuration<Config>.Instance.InvoiceSettings.TaxColumn;
                payload.Parameters["PrintDiscountColumn"] = Configuration<Config>.Instance.InvoiceSettings.DiscountColumn;
                payload.Parameters["PrintCustomerTaxNumber"] = Configuration<Config>.Instance.InvoiceSettings.CustomerTaxNumber;
                payload.Parameters["PrintCustomerCode"] = Configuration<Config>.Instance.InvoiceSettings.CustomerCode;
                payload.Parameters["PrintPaymentTypes"] = Configuration<Config>.Instance.InvoiceSettings.PaymentTypes;
                payload.Parameters["PrintCustomerPhoneNumber"] = Configuration<Config>.Instance.InvoiceSettings.CustomerPhoneNumber;
                payload.Parameters["PrintCustomerEmail"] = Configuration<Config>.Instance.InvoiceSettings.CustomerEmail;
                payload.Parameters["PrintOutstandingBalance"] = Configuration<Config>.Instance.InvoiceSettings.OutstandingBalance ? 1 : 0;
                payload.Parameters["InvoiceFooter"] = Configuration<Config>.Instance.InvoiceSettings.Footer;
                payload.Parameters["IsFooterCentered"] = Configuration<Config>.Instance.InvoiceSettings.IsFooterCentered;
            }

            // With explicit printer settings the name and copy count come from them and the dialog
            // is suppressed; PrintPrepared still shows it if PrinterName is empty.
            if (settings != null)
            {
                payload.PrinterName = settings.PrinterName;
                payload.NumberOfCopies = settings.NumberOfCopies;
                payload.ShowPrintDialog = false;
            }

            return payload;
        }

        /// <summary>
        /// Lazily walks a band and its Child chain recursively, yielding each band whose tag holds
        /// the no-excel marker. Because the method is an iterator, the EvenStyle clearing on each
        /// visited band happens only as the result is enumerated; Export enumerates it fully
        /// through AddRange.
        /// </summary>
        private IEnumerable<BandBase> GetChildBandsToRemove(BandBase band)
        {
            if (!string.IsNullOrEmpty(band.Tag) && band.Tag.Contains(NO_EXCEL_EXPORT_TAG))
            {
                yield return band;
            }

            band.EvenStyle = null;

            if (band.Child != null)
            {
                foreach (var child in GetChildBandsToRemove(band.Child))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Resolves the application service from the container on each call and takes its
        /// connection string.
        /// </summary>
        private string GetConnectionString()
        {
            return BrinevexContainer.Resolve<IApplicationService>().GetConnectionString();
        }

        /// <summary>
        /// Prints kitchen ticket.
        /// </summary>
        public void PrintKitchenTicket(IEnumerable<OrderItem> items)
        {
            // An empty list prints nothing. A missing "KitchenTicket" printer or an unknown
            // printer type also returns quietly, with no notification.
            if (!(items.Any()))
            {
                return;
            }
            var printer = PrinterFactory.Get("KitchenTicket");

            if (printer == null)
            {
                return;
            }

            var handler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);
            handler?.PrintKitchenTicket(items, printer);
        }

        public void PrintEstimate(Order order)
        {
            // The order is treated as a sequence of items; an empty order is not sent to the
            // printer.
            if (!(order.Any()))
            {
                return;
            }

            var printer = PrinterFactory.Get("Estimate");

            if (printer == null)
            {
                return;
            }

            var handler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);
            handler?.PrintEstimate(order, printer);
        }


        /// <summary>
        /// Sends the shift report to the "Service" printer together with the cash register from
        /// OrderFacade; nothing happens when that printer is not configured or no handler exists
        /// for its type.
        /// </summary>
        public void PrintShiftReport(ShiftReport report)
        {
            var printer = PrinterFactory.Get("Service");

            if (printer == null)
            {
                return;
            }

            var cashRegister = Singleton<OrderFacade>.Instance.GetCashRegister();

            var handler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);
            handler?.PrintCashOutReport(report, cashRegister, printer);
        }

        /// <summary>
        /// Builds the day-close slip as one text block: a header with the business date, then for
        /// each shift report the user's name, its payment lines and its total, then a summary of
        /// all payments grouped by payment type name with a grand total, and finally the closed-by
        /// block. The text is sent in a single job after it is fully built.
        /// </summary>
        public void PrintClosingDayReport(IEnumerable<ShiftReport> reports)
        {
            var printer = PrinterFactory.Get("Service");

            if (printer == null)
            {
                return;
            }

            var builder = new StringBuilder();

            builder.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Header")));
            var businessDateString = GetBusinessDateString();
            builder.AppendLine(printer.CenteredText(businessDateString));
            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();

            foreach (var report in reports)
            {
                builder.AppendLine(report.User.FullName);
                builder.AppendLine(printer.Separator('-'));

                foreach (var payment in report.Payments)
                {
                    builder.AppendLine(GetPaymentLine(payment, printer));
                }

                builder.AppendLine(printer.Separator('-'));
                // The user total is printed as a payment line with a translated label as its type
                // name, so it is aligned the same way as the payment rows above it.
                builder.AppendLine(GetPaymentLine(new Payment(new PaymentType(TranslationService.GetTranslation("Closing.Print.DayClose.Report.User.Total")), report.Total), printer));
                builder.AppendLine(printer.Separator('='));
                builder.AppendLine();
            }

            builder.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Summary")));
            builder.AppendLine(printer.Separator('='));

            // Flattens every report's payments and sums them per payment type name, so two types
            // with the same name are merged. Example: one report with Cash 50 and Card 20 and
            // another with Cash 30 give Cash 80 and Card 20, in first-seen order. The query is
            // deferred and runs again for the grand total below.
            var grouped = reports.SelectMany(report => report.Payments, (report, payment) => new { report, payment }).GroupBy(c => c.payment.PaymentType.Name, c => c.payment).Select(g => new Payment(new PaymentType(g.Key), g.Sum(x => x.Amount)));

            foreach (var payment in grouped)
            {
                builder.AppendLine(GetPaymentLine(payment, printer));
            }

            builder.AppendLine(printer.Separator('='));
            // Grand total is the sum of the grouped amounts, so with the example above it prints
            // 100.00.
            builder.AppendLine(GetPaymentLine(new Payment(new PaymentType(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Total")), grouped.Sum(x => x.Amount)), printer));
            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();

            AddClosedByUserAndTimeText(printer, builder);

            // The whole slip is sent between BeginJob and EndJob as a single print call.
            printer.BeginJob();
            printer.Print(builder.ToString());
            printer.EndJob();
        }

        /// <summary>
        /// Prints a cash receipt as text on the "Service" printer. A subscriber to
        /// PrintDocumentEvent can take over printing by setting IsHandled, in which case nothing is
        /// printed here. Unlike PrintRefund, a missing printer publishes an error notification to
        /// the user.
        /// </summary>
        public void PrintCashReceipt(Document document)
        {
            var printDocumentPayload = new PrintDocumentPayload(document);
            EventAggregator.Instance.GetEvent<PrintDocumentEvent>().Publish(printDocumentPayload);

            if (printDocumentPayload.IsHandled)
            {
                return;
            }

            var printer = PrinterFactory.Get("Service");

            if (printer == null)
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.PrinterNotFound"), NotificationMessageType.Error));
                return;
            }

            var company = Singleton<CustomerFacade>.Instance.MyCompany;

            // The job starts before the optional logo and the company name so all parts go out in
            // the same job.
            printer.BeginJob();

            if (printer.Settings.PrintBitmap)
            {
                printer.PrintBitmap();
                printer.PrintLine(string.Empty);
            }

            // The company name is printed directly in large centred type; every later line goes
            // into the builder and is printed at normal size in one call.
            printer.PrintLine(company.Name, PrintLineAlignment.Center, PrintLineFormat.Large);

            var builder = new StringBuilder();
            // The receipt number is the next cash receipt number from DocumentFacade, not the
            // document's own number.
            var nextNumber = Singleton<DocumentFacade>.Instance.GetNextCashReceiptNumber();
            var template = BrinevexContainer.Resolve<ITemplateService>().GetTemplate("Address.Pattern");

            // Address lines can be longer than the paper, so they are wrapped to PaperWidth; the
            // VAT line is not wrapped.
            builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), company.GetAddressFromPattern(template))).Wrap(printer.Settings.PaperWidth));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), company.TaxNumber));
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Date"), GetBusinessDateString()));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.ReceiptNumber"), nextNumber));
            builder.AppendLine(printer.Separator('-'));
            // The customer block is printed for any attached customer, including the default
            // customer that PrintRefund skips.
            if (document.Customer != null)
            {
                builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Customer"), document.Customer.Name)).Wrap(printer.Settings.PaperWidth));
                builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), document.Customer.GetAddressFromPattern(template))).Wrap(printer.Settings.PaperWidth));
                builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), document.Customer.TaxNumber));
            }
            builder.AppendLine();
            builder.AppendLine(printer.Separator('-'));

            decimal total = 0;

            // Each item takes two lines: the product name, then "quantity *" with the price pushed
            // to the right edge. Example: width 32, quantity "2", price "20.00": fill is 32 - 5 -
            // 1 - 2 = 24, where 2 covers the " *" text, giving a line of exactly 32 columns.
            foreach (var item in document.Items)
            {
                builder.AppendLine(item.Product.Name);
                // Drops trailing zeros up to five decimals, so 2 prints as "2" and 1.5 as "1.5".
                var quantity = item.Quantity.ToString("0.#####");
                var price = item.Price.ToString("N2");
                var fill = printer.Settings.PaperWidth - price.Length - quantity.Length - 2;
                builder.AppendLine(string.Format("{0} *{1}{2}", quantity, fill > 0 ? new string(' ', fill) : string.Empty, price));
                // The running total is net of tax (price before tax times quantity); the tax line
                // below is derived as document total minus this net sum. Example: net 100 and a
                // document total of 110 print a tax of 10.00.
                total += (item.PriceBeforeTax * item.Quantity);
            }

            builder.AppendLine(printer.Separator('='));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Total"))), total.ToString("N2")));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Tax"))), (document.Total - total).ToString("N2")));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.TotalAmount"))), document.Total.ToString("N2")));
            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine((string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.FiscalReceiptNumber"))));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Signature"))), (string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Stamp")))));

            printer.Print(builder.ToString());
            printer.EndJob();
        }

        /// <summary>
        /// Prints invoice.
        /// </summary>
        public void PrintInvoice(Document document)
        {
            PrintInvoice(document, null);
        }

        /// <summary>
        /// Asks ReportFileHelper for the document type's template, with the right-to-left flag, and
        /// prints it in the callback. When the helper reports an exception it is logged and the
        /// custom template error dialog is shown; printing goes ahead with the supplied file name
        /// only if the dialog returns true, and a null result counts as declined.
        /// </summary>
        public void PrintInvoice(Document document, PosPrinterSettings settings)
        {
            ReportFileHelper.Try(document.DocumentType.PrintTemplate, TranslationService.IsRightToLeft, (filename, ex) =>
            {
                if (ex != null)
                {
                    logger.Error(ex);

                    if (!(BrinevexContainer.Resolve<IDialogService>().ShowDialog(BrinevexContainer.GetInstance<ICustomTemplateErrorDialog>())).GetValueOrDefault())
                    {
                        return;
                    }
                }

                Print(GetPayload(document, filename, settings));
            });
        }

        /// <summary>
        /// Exports the invoice to fileName instead of printing it and returns false only when the
        /// template error dialog is declined. The dialog can be shown only on the UI thread; on any
        /// other thread the template exception is rethrown to the caller. Errors raised by Export
        /// itself are not caught here.
        /// </summary>
        public bool SaveInvoice(Document document, string fileName)
        {
            var result = true;

            ReportFileHelper.Try(document.DocumentType.PrintTemplate, TranslationService.IsRightToLeft, (templateFileName, ex) =>
            {
                if (ex != null)
                {
                    logger.Error(ex);

                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        if (!(BrinevexContainer.Resolve<IDialogService>().ShowDialog(BrinevexContainer.GetInstance<ICustomTemplateErrorDialog>())).GetValueOrDefault())
                        {
                            result = false;
                            return;
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // Uses the overload without printer settings; the destination file is set on the
                // payload afterwards because GetPayload does not take it.
                var payload = GetPayload(document, templateFileName);
                payload.Destination = fileName;

                Export(payload);
            });

            return result;
        }

        /// <summary>
        /// Creates a Report for one export and disposes it when done.
        /// </summary>
        public void Export(PrintPayload payload)
        {
            using (var report = new Report())
            {
                Export(payload, report);
            }
        }

        /// <summary>
        /// Loads the template, optionally strips it down for a data-only Excel export, prepares the
        /// report and writes it to payload.Destination with the exporter matching ExportType. A
        /// missing connection string is filled from the application service first, and the
        /// DatabaseLogin handler is attached before the report is loaded and prepared.
        /// </summary>
        public void Export(PrintPayload payload, Report report)
        {
            logger.Debug($"Generating {payload.ExportType} file using template {payload.FileName}");

            if (string.IsNullOrEmpty(payload.ConnectionString))
            {
                payload.ConnectionString = GetConnectionString();
            }

            using (var es = new EnvironmentSettings())
            {
                var exportSettings = GetExport(payload.ExportType);
                DatabaseLoginEventHandler databaseLoginHandler = null;

                databaseLoginHandler = (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(payload.ConnectionString))
                        {
                            e.ConnectionString = payload.ConnectionString;
                        }
                    };

                es.ReportSettings.ShowProgress = false;
                es.DatabaseLogin += databaseLoginHandler;
                LoadReportWithParametersAndData(report, payload);

                // Data-only mode applies only to Excel; for PDF the flag has no effect and the
                // full layout is exported.
                if (payload.ExportType == ExportType.Excel && payload.ExportDataOnly)
                {
                    foreach (ReportPage page in report.Pages)
                    {
                        // Title, summary and page footer bands are removed so the sheet holds just
                        // the data rows.
                        page.ReportTitle?.Delete();
                        page.ReportSummary?.Delete();
                        page.PageFooter?.Delete();

                        // Bands are collected first and deleted after the loop so
                        // page.ChildObjects is not changed while it is being enumerated.
                        var bandsToRemove = new List<BandBase>();

                        foreach (BandBase band in page.ChildObjects)
                        {
                            if (!string.IsNullOrEmpty(band.Tag) && band.Tag.Contains(NO_EXCEL_EXPORT_TAG))
                            {
                                bandsToRemove.Add(band);
                            }

                            // Clearing the even-row style removes alternating row shading from the
                            // exported sheet, for top-level bands here and for child bands in
                            // GetChildBandsToRemove.
                            band.EvenStyle = null;

                            if (band.Child != null)
                            {
                                bandsToRemove.AddRange(GetChildBandsToRemove(band.Child));
                            }
                        }

                        foreach (var band in bandsToRemove)
                        {
                            band.Delete();
                        }

                        if (page.PageHeader != null)
                        {
                            // The page header is kept but printed only once, giving a single
                            // header row at the top of the sheet instead of one per page.
                            page.PageHeader.PrintOn = PrintOn.FirstPage;
                        }
                    }
                }

                // The report is prepared only after all band changes, so the exported file
                // reflects the stripped layout.
                report.Prepare();
                report.Export(exportSettings, payload.Destination);

                es.DatabaseLogin -= databaseLoginHandler;
            }
        }

        /// <summary>
        /// Creates a Report for one print job and disposes it afterwards; the overload below
        /// accepts a caller-owned Report instead.
        /// </summary>
        public void Print(PrintPayload payload)
        {
            using (var report = new Report())
            {
                Print(payload, report);
            }
        }

        /// <summary>
        /// Logs the template file name, or the report name when no file is given, fills a missing
        /// connection string, then hands off to PrintPrepared.
        /// </summary>
        public void Print(PrintPayload payload, Report report)
        {
            logger.Debug("Print template " + (payload.FileName ?? payload.ReportName));

            if (string.IsNullOrEmpty(payload.ConnectionString))
            {
                payload.ConnectionString = GetConnectionString();
            }

            PrintPrepared(payload, report);
        }

        /// <summary>
        /// Prints a refund slip in the same text layout as the cash receipt, with these
        /// differences: PrintRefundEvent is published instead, a missing "Service" printer returns
        /// without a notification, the document's own number is printed as the refund number, and
        /// the customer block is left out for the default customer. Amounts are printed with their
        /// sign flipped.
        /// </summary>
        public void PrintRefund(Document document)
        {
            var printDocumentPayload = new PrintDocumentPayload(document);
            EventAggregator.Instance.GetEvent<PrintRefundEvent>().Publish(printDocumentPayload);

            if (printDocumentPayload.IsHandled)
            {
                return;
            }

            var printer = PrinterFactory.Get("Service");

            if (printer == null)
            {
                return;
            }

            var company = Singleton<CustomerFacade>.Instance.MyCompany;
            var template = BrinevexContainer.Resolve<ITemplateService>().GetTemplate("Address.Pattern");

            printer.BeginJob();

            if (printer.Settings.PrintBitmap)
            {
                printer.PrintBitmap();
                printer.PrintLine(string.Empty);
            }

            printer.PrintLine(company.Name, PrintLineAlignment.Center, PrintLineFormat.Large);

            var builder = new StringBuilder();

            builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), company.GetAddressFromPattern(template))).Wrap(printer.Settings.PaperWidth));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), company.TaxNumber));
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Date"), GetBusinessDateString()));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.Refund"), document.Number));
            builder.AppendLine(printer.Separator('-'));

            // The default customer is compared by Id, so a refund to a walk-in customer prints no
            // customer block.
            if (document.Customer != null && !document.Customer.Id.Equals(Singleton<CustomerFacade>.Instance.DefaultCustomer.Id))
            {
                builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Customer"), document.Customer.Name)).Wrap(printer.Settings.PaperWidth));
                builder.AppendLine((string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), document.Customer.GetAddressFromPattern(template))).Wrap(printer.Settings.PaperWidth));
                builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), document.Customer.TaxNumber));
                builder.AppendLine();
                builder.AppendLine(printer.Separator('-'));
            }
            decimal total = 0;

            // Item lines show "quantity *price" on the left and the line sum on the right.
            // Quantities are negated for display, so a stored -2 at 10.00 prints "2 *10.00" and a
            // sum of 20.00. Example at width 32: fill is 32 - 5 - 5 - 1 - 2 = 19, and 8 + 19 + 5
            // gives 32 columns.
            foreach (var item in document.Items)
            {
                builder.AppendLine(item.Product.Name);
                var quantity = (-item.Quantity).ToString("0.#####");
                var price = item.Price.ToString("N2");
                var sum = (-item.Quantity * item.Price).ToString("N2");
                var fill = printer.Settings.PaperWidth - price.Length - sum.Length - quantity.Length - 2;
                builder.AppendLine(string.Format("{0} *{1}{2}{3}", quantity, price, fill > 0 ? new string(' ', fill) : string.Empty, sum));
                // The net total is summed without negation and flipped only when printed, as is
                // the tax derived from document.Total minus this net total.
                total += item.PriceBeforeTax * item.Quantity;
            }

            builder.AppendLine(printer.Separator('='));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Total"))), (-total).ToString("N2")));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Tax"))), (-(document.Total - total)).ToString("N2")));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.TotalAmount"))), (-document.Total).ToString("N2")));
            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine((string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.FiscalReceiptNumber"))));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(AddSpaces(printer, (string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Signature"))), (string.Format("{0}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Stamp")))));

            printer.Print(builder.ToString());
            printer.EndJob();
        }

        /// <summary>
        /// Throws when the document type has no print template; otherwise resolves the template's
        /// local file for the current text direction and builds the payload without printer
        /// settings.
        /// </summary>
        public PrintPayload GetPayload(Document document)
        {
            if (string.IsNullOrEmpty(document.DocumentType.PrintTemplate))
            {
                throw new Exception("Print template missing.");
            }

            var templateFileName = ReportFileHelper.GetLocalFileName(document.DocumentType.PrintTemplate, TranslationService.IsRightToLeft);

            return GetPayload(document, templateFileName, null);
        }

        /// <summary>
        /// The template name is used as the payload's file name as given, with no lookup through
        /// ReportFileHelper.
        /// </summary>
        public PrintPayload GetPayload(Document document, string templateName)
        {
            return GetPayload(document, templateName, null);
        }

        public IPrinter GetPrinter(string operation)
        {
            return PrinterFactory.Get(operation);
        }

        /// <summary>
        /// Builds an in-memory sample document of the default type with a demo customer, three
        /// items and a cash payment, then sends it to the receipt handler for the given printer's
        /// type. The document number comes from the document service, so it is requested after
        /// DocumentType is set on the document.
        /// </summary>
        public void PrintTestPage(IPrinter printer)
        {
            var documentService = BrinevexContainer.Resolve<IDocumentService>();
            var type = documentService.GetDefaultDocumentType();

            var doc = new Document
            {
                DocumentType = type,
                Date = DateTime.Today,
                User = Session.Get<User>(),
                Customer = new Customer
                {
                    Id = 123,
                    Name = "Demo customer",
                    StreetName = "Main street",
                    BuildingNumber = "1",
                    City = "Welldone",
                    Code = "123",
                    Email = "customer@email.com",
                    PhoneNumber = "+1 234 567",
                    PostalCode = "12345",
                    AdditionalStreetName = "Sunny Blvd",
                    PlotIdentification = "0001",
                    CitySubdivisionName = "Dst. A",
                    CountrySubentity = "Subent.",
                    Country = new Country
                    {
                        Id = 1,
                        Code = "MYC",
                        Name = "My country"
                    },
                    TaxNumber = "0123456789"
                }
            };

            doc.Number = (documentService.GetNextDocumentNumber(doc));

            doc.Items.AddRange(new[] {
                new DocumentItem
                {
                    Product= new Product
                    {
                        Name = "Demo item 1",
                        MeasurementUnit = new MeasurementUnit {
                            Name= "pcs"
                        }
                    },
                    Price = 10,
                    Quantity = 1 ,
                    Id = 1,
                    Taxes = new TaxList(new[] { new Tax { Id = 1, Rate = 10 } })
                },
                new DocumentItem
                {
                    Product= new Product
                    {
                        Name = "Demo item 2",
                        MeasurementUnit = new MeasurementUnit {
                            Name= "pcs"
                        }
                    },
                    Price = 20,
                    Quantity = 2,
                    Id = 2,
                    Taxes = new TaxList(new[] { new Tax { Id = 1, Rate = 10 } })
                },
                new DocumentItem
                {
                    Product= new Product
                    {
                        Name = "Demo item 3",
                        MeasurementUnit = new MeasurementUnit {
                            Name= "pcs"
                        }
                    },
                    Price = 30,
                    Quantity = 3,
                    Id = 3,
                    Taxes = new TaxList(new[] { new Tax { Id = 2, Rate = 20 } })
                }
            });

            // The document total is the sum of the item totals computed by DocumentItem from the
            // price, quantity and taxes set above.
            doc.Total = doc.Items.Sum(x => x.Total);

            // Rounds the cash payment up to the next multiple of 100 so the test page shows
            // change. Example: total 150 gives 150 + (100 - 50) = 200; a total that is already a
            // multiple such as 200 gives 300, since a full 100 is added.
            var cash = doc.Total + (100 - doc.Total % 100);

            doc.Payments.Add(new Payment(new PaymentType("Cash"), cash));

            var handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);
            handler?.PrintTestPage(doc, printer);
        }

        /// <summary>
        /// Prints a credit payment note on the "CreditPaymentNote" printer through the receipt
        /// handler for its type; nothing happens when that printer is not configured.
        /// </summary>
        public void PrintCreditPaymentReceipt(CreditPaymentSummary reconciliationSummary)
        {
            var printer = PrinterFactory.Get("CreditPaymentNote");

            if (printer == null)
            {
                return;
            }

            var handler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);
            handler?.PrintCreditPaymentReceipt(reconciliationSummary, printer);
        }
    }
}
