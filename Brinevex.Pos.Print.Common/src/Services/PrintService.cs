/*
 * Turns point-of-sale data into printed output by two routes. The first builds plain-text receipts
 * in a StringBuilder and sends them to an IPrinter looked up by operation name. The second loads
 * FastReport templates, fills in their parameters, and then prints them or exports them to a file.
 * Kitchen tickets, estimates, shift reports, credit-payment receipts and test pages are passed to
 * a printer handler chosen by the printer's type. Closing-day reports, cash receipts and refunds
 * are laid out here instead, with amounts right-aligned by padding to the paper width. For
 * templates, the payload's connection string reaches FastReport through a DatabaseLogin handler,
 * and when the payload has none it falls back to GetConnectionString from the derived class.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text;
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using System.Reflection;

namespace Brinevex.Pos.Print.Common.Services
{
    /// <summary>
    /// Base for print services that differ only in where report data comes from. Derived classes
    /// supply the database connection string that FastReport templates use.
    /// </summary>
    public abstract class PrintService : Facade.Services.IPrintService
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type, which is found by
        /// reflection.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used whenever a payload has no connection string of its own, and by every GetPayload
        /// overload.
        /// </summary>
        protected abstract string GetConnectionString();

        #region Public

        public void PrintKitchenTicket(IEnumerable<OrderItem> items)
        {
            // An empty sequence returns before any printer lookup, so no blank ticket is sent.
            if (!items.Any())
                return;

            // If no printer is set up for the "KitchenTicket" operation, or no handler exists for
            // its type, the call does nothing.
            IPrinter printer = PrinterFactory.Get("KitchenTicket");

            if (printer != null)
            {
                var printerHandler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);

                if (printerHandler != null)
                    printerHandler.PrintKitchenTicket(items, printer);
            }
        }

        public void PrintEstimate(Order order)
        {
            // Order is enumerable, and an order with no entries prints no estimate.
            if (!order.Any())
                return;

            IPrinter printer = PrinterFactory.Get("Estimate");

            if (printer != null)
            {
                var printerHandler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);

                if (printerHandler != null)
                    printerHandler.PrintEstimate(order, printer);
            }
        }

        public void PrintShiftReport(ShiftReport report)
        {
            // Shift reports go to the "Service" printer, the same one used for the closing-day
            // report, cash receipts and refunds.
            IPrinter printer = PrinterFactory.Get("Service");

            if (printer == null) return;

            // The cash register comes from the order facade so the handler can print it alongside
            // the report.
            CashRegister cashRegister = Singleton<OrderFacade>.Instance.GetCashRegister();

            var printerHandler = PrinterHandlerFactory.GetServicePrinterHandler(printer.Settings.PrinterType);

            if (printerHandler != null)
                printerHandler.PrintCashOutReport(report, cashRegister, printer);
        }

        public void PrintClosingDayReport(IEnumerable<ShiftReport> reports)
        {
            IPrinter printer = PrinterFactory.Get("Service");

            if (printer == null) return;

            // The whole report is built as one string and sent in a single job at the end. Only
            // separators and centered headers depend on the printer's width.
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Header")));
            string businessDate = GetBusinessDateString();

            builder.AppendLine(printer.CenteredText(businessDate));
            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();

            // Each shift report gets a block: the user's name, one line per payment, and the shift
            // total under a dashed rule.
            foreach (var item in reports)
            {
                builder.AppendLine(item.User.FullName);
                builder.AppendLine(printer.Separator('-'));

                foreach (var payment in item.Payments)
                {
                    builder.AppendLine(GetPaymentLine(payment, printer));
                }

                builder.AppendLine(printer.Separator('-'));

                // The total line reuses GetPaymentLine by wrapping a translated label in a
                // throwaway PaymentType, so it aligns like the payment rows.
                builder.AppendLine(GetPaymentLine(new Payment(new PaymentType(TranslationService.GetTranslation("Closing.Print.DayClose.Report.User.Total")), item.Total), printer));

                builder.AppendLine(printer.Separator('='));
                builder.AppendLine();
            }

            builder.AppendLine(printer.CenteredText(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Summary")));
            builder.AppendLine(printer.Separator('='));

            // Adds payments from every shift by payment type name. For example, user A with Cash
            // 50 and Card 20 plus user B with Cash 30 gives Cash 80 and Card 20. The query is
            // deferred, so it is evaluated again by the foreach and again by the Sum for the grand
            // total.
            var payments = (from report in reports
                                from payment in report.Payments
                                group new { report, payment } by payment.PaymentType.Name into g
                                select new Payment(new PaymentType(g.Key), g.Sum(x => x.payment.Amount)));

            foreach (var summaryPayment in payments)
            {
                builder.AppendLine(GetPaymentLine(summaryPayment, printer));
            }

            builder.AppendLine(printer.Separator('='));
            // The grand total is the sum of the grouped amounts, so it equals the sum of all
            // payments across every shift.
            builder.AppendLine(GetPaymentLine(new Payment(new PaymentType(TranslationService.GetTranslation("Closing.Print.DayClose.Report.Total")), payments.Sum(x => x.Amount)), printer));
            builder.AppendLine(printer.Separator('='));

            builder.AppendLine();

            // The footer names the logged-in user and the current clock time, while the header
            // shows the session's business date.
            AddClosedByUserAndTimeText(printer, builder);

            printer.BeginJob();
            printer.Print(builder.ToString());
            printer.EndJob();
        }

        public void PrintCashReceipt(Document document)
        {
            // Publishes the document first so another subscriber can print it. If the subscriber
            // sets IsHandled, the built-in text receipt is skipped.
            var @event = EventAggregator.Instance.GetEvent<PrintDocumentEvent>();
            var payload = new PrintDocumentPayload(document);
            @event.Publish(payload);

            if (payload.IsHandled)
                return;

            IPrinter printer = PrinterFactory.Get("Service");

            // Unlike refunds, a missing "Service" printer here raises an error notification for
            // the user before returning.
            if (printer == null)
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.PrinterNotFound"), NotificationMessageType.Error));

                return;
            }

            Company myCompany = Singleton<CustomerFacade>.Instance.MyCompany;

            printer.BeginJob();

            // The logo bitmap is printed only if the printer settings ask for it, followed by a
            // blank line to separate it from the company name.
            if (printer.Settings.PrintBitmap)
            {
                printer.PrintBitmap();
                printer.PrintLine(string.Empty);
            }

            // The company name is printed on its own through PrintLine so it can be bold, large
            // and centered. Everything after it goes through the builder as plain text.
            printer.PrintLine(myCompany.Name, PrintLineAlignment.Center, PrintLineFormat.Bold | PrintLineFormat.Large);
            
            StringBuilder builder = new StringBuilder();

            // The receipt number is fetched once from the document facade and printed in the
            // header.
            string cashReceiptNumber = Singleton<DocumentFacade>.Instance.GetNextCashReceiptNumber();

            // Address lines can be long, so they are wrapped to the paper width. The VAT number
            // and date lines are not wrapped.
            builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), myCompany.AddressLine), printer.Settings.PaperWidth));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), myCompany.TaxNumber));
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Date"), GetBusinessDateString()));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.ReceiptNumber"), cashReceiptNumber));
            builder.AppendLine(printer.Separator('-'));
            
          
            // Customer details are printed only when the document has a customer.
            if (document.Customer != null)
            {
                builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Customer"), document.Customer.Name), printer.Settings.PaperWidth));
                builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), document.Customer.FullAddress), printer.Settings.PaperWidth));
                builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), document.Customer.TaxNumber));
            }
          

            builder.AppendLine();

            builder.AppendLine(printer.Separator('-'));

            decimal itemsTotal = 0;

            foreach (var item in document.Items)
            {
                builder.AppendLine(item.Product.Name);

                // The format "0.#####" drops trailing zeros and keeps up to five decimals: 2
                // prints as "2" and 1.5 as "1.5".
                string quantity = item.Quantity.ToString("0.#####");
                string price = item.Price.ToString("N2");

                // The 2 covers the " *" after the quantity. With width 32, quantity "2" and price
                // "10.00", spaces = 32 - 5 - 1 - 2 = 24, so the line is exactly 32 characters with
                // the price at the right edge.
                int spaces = printer.Settings.PaperWidth - price.Length - quantity.Length - 2;

                // Negative padding is clamped to zero, so an overlong line simply runs past the
                // paper width.
                builder.AppendLine(string.Format("{0} *{1}{2}", quantity, new string(' ', spaces > 0 ? spaces : 0), price));

                // Adds the pre-tax amount of each item. Tax below is whatever remains of the
                // document total: net 100 and total 110 print tax as 10.00.
                itemsTotal += item.PriceBeforeTax * item.Quantity;
            }

            builder.AppendLine(printer.Separator('='));

            // "N2" gives two decimals with the current culture's group and decimal separators.
            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Total")), itemsTotal.ToString("N2")));

            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Tax")), (document.Total - itemsTotal).ToString("N2")));

            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.TotalAmount")), document.Total.ToString("N2")));

            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();
            builder.AppendLine();

            builder.AppendLine(printer.Separator('-'));
            // The fiscal receipt number is only a translated label followed by blank lines,
            // leaving room to fill it in by hand.
            builder.AppendLine(TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.FiscalReceiptNumber"));

            builder.AppendLine();
            builder.AppendLine();

            builder.AppendLine(printer.Separator('-'));
            // The signature label sits at the left edge and the stamp label at the right, padded
            // to the paper width.
            builder.AppendLine(AddSpaces(printer, TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Signature"),
                TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Stamp")));

            // All builder text goes to the printer in one call between BeginJob and EndJob, after
            // the bitmap and company name already printed in the same job.
            printer.Print(builder.ToString());

            printer.EndJob();
        }

        public void PrintInvoice(Document document)
        {
            // The payload has no printer name, so PrintPrepared shows the print dialog.
            var payload = GetPayload(document);

            Print(payload);
        }

        /// <summary>
        /// The dialog is turned off, but PrintPrepared still shows it if settings.PrinterName is
        /// empty. NumberOfCopies is applied only when it is 1 or more.
        /// </summary>
        public void PrintInvoice(Document document, PosPrinterSettings settings)
        {
            var payload = GetPayload(document);
            payload.PrinterName = settings.PrinterName;
            payload.NumberOfCopies = settings.NumberOfCopies;
            payload.ShowPrintDialog = false;

            Print(payload);
        }

        /// <summary>
        /// The export format follows payload.ExportType, which GetPayload does not set. GetExport
        /// produces PDF for anything other than Excel. The method returns true whenever Export does
        /// not throw.
        /// </summary>
        public bool SaveInvoice(Document document, string fileName)
        {
            var payload = GetPayload(document);
            payload.Destination = fileName;

            Export(payload);

            return true;
        }

        public void Export(PrintPayload payload)
        {
            // Creates a report just for this export and disposes it afterwards. The overload below
            // lets callers supply their own report.
            using (var report = new FastReport.Report())
            {
                Export(payload, report);
            }
        }

        public void Export(PrintPayload payload, FastReport.Report report)
        {
            logger.Debug(string.Format("Generate PDF file using provided template {0}", payload.FileName));

            // Fills in the connection string here so that the DatabaseLogin handler below has one
            // to inject.
            if (string.IsNullOrEmpty(payload.ConnectionString))
                payload.ConnectionString = GetConnectionString();

            // The environment settings are disposed at the end of the block, and the login handler
            // is detached before that.
            using (var settings = new FastReport.EnvironmentSettings())
            {
                var export = GetExport(payload.ExportType);

                // Replaces the template's stored connection string with the payload's each time
                // FastReport opens a data connection. An empty payload string leaves the
                // template's own string in place.
                FastReport.DatabaseLoginEventHandler handler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(payload.ConnectionString))
                        e.ConnectionString = payload.ConnectionString;
                };

                // The progress window is turned off so export runs without any UI.
                settings.ReportSettings.ShowProgress = false;
                settings.DatabaseLogin += handler;

                LoadAndSetParameters(payload, report);

                // For a data-only Excel export, the title, summary and page-footer bands are
                // removed from each page before Prepare, so the sheet contains only data rows.
                if (payload.ExportType == ExportType.Excel && payload.ExportDataOnly)
                {
                    foreach (FastReport.ReportPage page in report.Pages.Cast<FastReport.ReportPage>())
                    {
                        if (page.ReportTitle != null)
                            page.RemoveChild(page.ReportTitle);
                        if (page.ReportSummary != null)
                            page.RemoveChild(page.ReportSummary);
                        if (page.PageFooter != null)
                            page.RemoveChild(page.PageFooter);
                    }
                }

                // Prepare must run after loading, setting parameters and trimming bands, because
                // it builds the pages that Export then writes to Destination.
                report.Prepare();
                report.Export(export, payload.Destination);

                settings.DatabaseLogin -= handler;
            }
        }

        public void Print(PrintPayload payload)
        {
            // Falls back to ReportName for the log message when no template file is set.
            logger.Debug(string.Format("Print template {0}", payload.FileName ?? payload.ReportName));

            if (string.IsNullOrEmpty(payload.ConnectionString))
                payload.ConnectionString = GetConnectionString();

            using (var report = new FastReport.Report())
            {
                PrintPrepared(payload, report);
            }
        }

        /// <summary>
        /// Returns four fixed journal templates, each resolved to a local file path and paired with
        /// a translated display name.
        /// </summary>
        public IEnumerable<Report> GetJournalReports()
        {
            return new Report[]
            {
                new Report(){FileName = Helpers.ReportFileHelper.GetLocalFileName("Journal\\Products"), Name = TranslationService.GetTranslation("Invoices.Reports.List.Products")},
                new Report(){FileName = Helpers.ReportFileHelper.GetLocalFileName("Journal\\VATRates"), Name = TranslationService.GetTranslation("Invoices.Reports.List.VATRates")},
                new Report(){FileName = Helpers.ReportFileHelper.GetLocalFileName("Journal\\PaymentTypes"), Name = TranslationService.GetTranslation("Invoices.Reports.List.PaymentTypes")},
                new Report(){FileName = Helpers.ReportFileHelper.GetLocalFileName("Journal\\Customers"), Name = TranslationService.GetTranslation("Invoices.Reports.List.Customers")}
            };
        }

        public void PrintRefund(Document document)
        {
            // Same hand-off as cash receipts but with a refund event. A subscriber that sets
            // IsHandled stops the built-in printout.
            var eventHandler = EventAggregator.Instance.GetEvent<PrintRefundEvent>();
            var payload = new PrintDocumentPayload(document);
            eventHandler.Publish(payload);

            if (payload.IsHandled)
                return;

            IPrinter printer = PrinterFactory.Get("Service");

            // With no "Service" printer the refund returns silently, with no notification.
            if (printer == null)
                return;

            Company myCompany = Singleton<CustomerFacade>.Instance.MyCompany;

            printer.BeginJob();

            if (printer.Settings.PrintBitmap)
            {
                printer.PrintBitmap();
                printer.PrintLine(string.Empty);
            }

            printer.PrintLine(myCompany.Name, PrintLineAlignment.Center, PrintLineFormat.Bold | PrintLineFormat.Large);

            StringBuilder builder = new StringBuilder();

            builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"), myCompany.AddressLine), printer.Settings.PaperWidth));

            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"), myCompany.TaxNumber));
            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Date"), GetBusinessDateString()));
            // The refund header shows the document's own number, where a cash receipt shows a
            // newly fetched receipt number.
            builder.AppendLine(string.Format("{0}: {1}", TranslationService.GetTranslation("Invoices.Documents.Print.Refund"), document.Number));
            builder.AppendLine(printer.Separator('-'));

            // Customer details are skipped both when there is no customer and when the customer's
            // Uid matches the default customer from CustomerFacade.
            if (document.Customer != null &&
                !document.Customer.Uid.Equals(Singleton<CustomerFacade>.Instance.DefaultCustomer.Uid))
            {
                builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}",
                    TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Customer"),
                    document.Customer.Name), printer.Settings.PaperWidth));
                builder.AppendLine(StringHelper.Wrap(string.Format("{0}: {1}",
                    TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Address"),
                    document.Customer.FullAddress), printer.Settings.PaperWidth));
                builder.AppendLine(string.Format("{0}: {1}",
                    TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.VatNumber"),
                    document.Customer.TaxNumber));

                builder.AppendLine();
                builder.AppendLine(printer.Separator('-'));
            }

            decimal itemsTotal = 0;

            foreach (var item in document.Items)
            {
                builder.AppendLine(item.Product.Name);

                // Quantity and line total are printed with their sign inverted relative to the
                // stored values.
                string quantity = (-item.Quantity).ToString("0.#####");
                string price = item.Price.ToString("N2");
                string itemTotal = (-item.Quantity * item.Price).ToString("N2");

                // With width 32, Quantity -2 and Price 10, quantity is "2", price is "10.00" and
                // itemTotal is "20.00". That gives spaces = 32 - 5 - 5 - 1 - 2 = 19, and the line
                // is "2 *10.00" plus 19 spaces plus "20.00", 32 characters in all.
                int spaces =
                    printer.Settings.PaperWidth - price.Length - itemTotal.Length - quantity.Length - 2;

                builder.AppendLine(string.Format("{0} *{1}{2}{3}", quantity, price,
                    spaces > 0 ? new string(' ', spaces) : string.Empty, itemTotal));

                itemsTotal +=  item.PriceBeforeTax * item.Quantity;
            }

            builder.AppendLine(printer.Separator('='));

            // The three totals use the same arithmetic as the cash receipt with the sign flipped.
            // Net -100 and total -110 print as 100.00, tax 10.00 and 110.00.
            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Total")), (-itemsTotal).ToString("N2")));

            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Tax")), (-(document.Total - itemsTotal)).ToString("N2")));

            builder.AppendLine(AddSpaces(printer, string.Format("{0}:", TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.TotalAmount")), (-document.Total).ToString("N2")));

            builder.AppendLine(printer.Separator('='));
            builder.AppendLine();
            builder.AppendLine();

            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.FiscalReceiptNumber"));
            builder.AppendLine();
            builder.AppendLine();

            builder.AppendLine(printer.Separator('-'));
            builder.AppendLine(AddSpaces(printer, TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Signature"),
                TranslationService.GetTranslation("Invoices.Documents.Print.CashReceipt.Stamp")));

            printer.Print(builder.ToString());

            printer.EndJob();
        }

        public PrintPayload GetPayload(Document document)
        {
            // A document type without a print template cannot be turned into a payload, so this
            // throws before any report is created.
            if (string.IsNullOrEmpty(document.DocumentType.PrintTemplate))
                throw new Exception("Print template missing.");

            // The template receives the document's Uid as parameter "Id", and the connection
            // string is filled in straight away.
            return new PrintPayload()
            {
                FileName = Helpers.ReportFileHelper.GetLocalFileName(document.DocumentType.PrintTemplate),
                ConnectionString = GetConnectionString(),
                Parameters = new Dictionary<string, object>() { { "Id", document.Uid } }
            };
        }

        /// <summary>
        /// The document's payload on the given template file.
        /// </summary>
        public PrintPayload GetPayload(Document document, string fileName)
        {
            // Uses fileName as given, without ReportFileHelper resolution and without checking the
            // document type's template.
            return new PrintPayload()
            {
                FileName = fileName,
                ConnectionString = GetConnectionString(),
                Parameters = new Dictionary<string, object>() { { "Id", document.Uid } }
            };
        }

        public PrintPayload GetPayload(string templateName)
        {
            // Gives only a template and a connection string. Parameters and Data stay unset, so
            // LoadAndSetParameters skips them.
            return new PrintPayload()
            {
                FileName = Helpers.ReportFileHelper.GetLocalFileName(templateName),
                ConnectionString = GetConnectionString()
            };
        }

        /// <summary>
        /// Lets the caller keep ownership of the report, which is not disposed here. With FileName
        /// empty the report is used as already loaded.
        /// </summary>
        public void Print(PrintPayload payload, FastReport.Report report)
        {
            logger.Debug(string.Format("Print template {0}", payload.FileName ?? payload.ReportName));

            if (string.IsNullOrEmpty(payload.ConnectionString))
                payload.ConnectionString = GetConnectionString();

            PrintPrepared(payload, report);
        }        
        #endregion

        #region Private                      
        /// <summary>
        /// The translated text is used as a format string, with the date and time placed at {0}.
        /// </summary>
        private static string GetOrderTimeString()
        {
            return string.Format(TranslationService.GetTranslation("Order.Print.Time"), GetDateAndTimeString());
        }

        private static string GetDateAndTimeString()
        {
            // Uses the machine clock in short date and time formats, unlike GetBusinessDateString.
            return string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
        }

        private static string GetBusinessDateString()
        {
            // Prints the session's business day, which can differ from today's date.
            return Session.BusinessDay.ToShortDateString();
        }

        private static string GetOrderUserString()
        {
            // The translated text is a format string, with the current session user's full name
            // placed at {0}.
            return string.Format(TranslationService.GetTranslation("Order.Print.User"), Session.Get<User>().FullName);
        }

        private static void AddClosedByUserAndTimeText(IPrinter printer, StringBuilder builder)
        {
            builder.AppendLine(string.Format("{0}:", TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy")));
            builder.AppendLine();
            // An underscore rule gives a signature line, with the closing user's name centered
            // under it in parentheses.
            builder.AppendLine(printer.Separator('_'));
            builder.AppendLine(printer.CenteredText(string.Format("( {0} )", Session.Get<User>().FullName)));
            builder.AppendLine();
            builder.AppendLine(GetDateAndTimeString());
            builder.AppendLine(printer.Separator('='));
        }

        private static string GetPaymentLine(Payment payment, IPrinter printer)
        {
            string totalAmount = payment.Amount.ToString("N2");

            // The 1 accounts for the colon after the name. With width 32, "Cash" and "12.50",
            // spaces = 32 - 5 - 5 = 22, giving a 32-character line.
            int spaces = printer.Settings.PaperWidth - (payment.PaymentType.Name.Length + 1) - totalAmount.Length;

            return string.Format("{0}:{1}{2}", payment.PaymentType.Name, spaces > 0 ? new string(' ', spaces) : string.Empty, totalAmount);
        }

        private string AddSpaces(IPrinter printer, string left, string right)
        {
            // With width 32, "Total:" and "100.00" get 20 spaces between them. If the two strings
            // together exceed the width, they are joined with no padding.
            int spaces = printer.Settings.PaperWidth - left.Length - right.Length;

            return string.Format("{0}{1}{2}", left, spaces > 0 ? new string(' ', spaces) : string.Empty, right);
        }

        private static void LoadAndSetParameters(PrintPayload payload, FastReport.Report report)
        {
            // Loading comes first so that the parameter values and registered data apply to the
            // loaded template. With no file name, the report passed in is used as it is.
            if (!string.IsNullOrEmpty(payload.FileName))
            {
                report.Load(payload.FileName);
            }

            if (payload.Parameters != null)
            {
                foreach (var parameter in payload.Parameters)
                {
                    report.SetParameterValue(parameter.Key, parameter.Value);
                }
            }

            if (payload.Data != null)
                report.RegisterData(payload.Data);

            // If the template contains a text object named "TextSignature", it is restyled as
            // small dark-gray Arial at the top-left, sized to its text, and its text is replaced
            // with the fixed credit line.
            var signature = report.FindObject("TextSignature") as FastReport.TextObject;

            if (signature != null)
            {
                signature.TextColor = Color.DarkGray;
                signature.Font = new Font("Arial", 8);
                signature.Left = 0;
                signature.Top = 0;
                signature.AutoWidth = true;
                signature.Text = "Created with Brinevex - www.brinevex.example";
            }
        }

        private static void PrintPrepared(PrintPayload payload, FastReport.Report report)
        {
            // Mirrors Export: the login handler injects the payload's connection string, and the
            // progress window is turned off.
            using (var settings = new FastReport.EnvironmentSettings())
            {
                FastReport.DatabaseLoginEventHandler handler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(payload.ConnectionString))
                        e.ConnectionString = payload.ConnectionString;
                };

                settings.ReportSettings.ShowProgress = false;
                settings.DatabaseLogin += handler;

                LoadAndSetParameters(payload, report);

                if (!string.IsNullOrEmpty(payload.PrinterName))
                    report.PrintSettings.Printer = payload.PrinterName;

                // Zero or a negative copy count leaves the report's own copies setting unchanged.
                if (payload.NumberOfCopies >= 1)
                    report.PrintSettings.Copies = payload.NumberOfCopies;

                // The print dialog is always shown when no printer name is given, because
                // otherwise FastReport would have no printer chosen by the caller.
                report.PrintSettings.ShowDialog = string.IsNullOrEmpty(payload.PrinterName) || payload.ShowPrintDialog;

                report.Print();

                settings.DatabaseLogin -= handler;
            }
        }

        private static FastReport.Export.ExportBase GetExport(ExportType exportType)
        {
            FastReport.Export.ExportBase export = null;

            // Excel gets a seamless Excel 2007 export. Pdf and every other value get a PDF export
            // with embedded fonts.
            switch (exportType)
            {
                case ExportType.Pdf:
                    export = new FastReport.Export.Pdf.PDFExport();
                    ((FastReport.Export.Pdf.PDFExport)export).EmbeddingFonts = true;
                    break;
                case ExportType.Excel:
                    export = new FastReport.Export.OoXML.Excel2007Export();
                    ((FastReport.Export.OoXML.Excel2007Export)export).Seamless = true;
                    break;             
                default:
                    export = new FastReport.Export.Pdf.PDFExport();
                    ((FastReport.Export.Pdf.PDFExport)export).EmbeddingFonts = true;
                    break;
            }

            return export;
        }


        public void PrintCreditPaymentReceipt(CreditPaymentSummary paymentSummary)
        {
            // Unlike kitchen tickets and estimates, credit-payment receipts use a receipt printer
            // handler rather than a service handler.
            IPrinter printer = PrinterFactory.Get("CreditPaymentNote");

            if (printer == null)
                return;

            var printerHandler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

            if (printerHandler != null)
                printerHandler.PrintCreditPaymentReceipt(paymentSummary, printer);
        }

        /// <summary>
        /// Exposes the same operation-name lookup the print methods use internally, so callers can
        /// inspect a printer's settings.
        /// </summary>
        public IPrinter GetPrinter(string operation)
        {
            return PrinterFactory.Get(operation);
        }

        public void PrintTestPage(IPrinter printer)
        {
            // The default document type supplies the code used in the demo number, such as
            // "yy-CODE-000123".
            var defaultDocumentType = BrinevexContainer.Resolve<Facade.Services.IDocumentService>().GetDefaultDocumentType();

            Document document = new Document()
            {
                Number = string.Format("{0}-{1}-000123", DateTime.Today.ToString("yy"), defaultDocumentType.Code),
                Date = DateTime.Today,
                User = Session.Get<User>(),
                Customer = new Customer()
            };

            document.Items.AddRange(new DocumentItem[]
            {                
                new DocumentItem() { Uid = 1,Product = new Product(){ Name = "Demo item 1"}, Price = 10, Quantity = 1, VATRate = new VATRate(){ Uid = 1,Rate = 0.1m } },
                new DocumentItem() { Uid = 2, Product = new Product(){ Name = "Demo item 2"}, Price = 20, Quantity = 2 ,VATRate = new VATRate(){ Uid = 1,Rate = 0.1m }},
                new DocumentItem() { Uid = 3, Product = new Product(){ Name = "Demo item 3"}, Price = 30, Quantity = 3 ,VATRate = new VATRate(){ Uid = 2, Rate = 0.2m }},
            });

            // The document total is the sum of the items' own Total values.
            document.Total = document.Items.Sum(x => x.Total);

            // Rounds the tendered cash up to the next multiple of 100. A total of 140 gives 140 +
            // 60 = 200, and a total of exactly 200 gives 300.
            decimal totalTendered = document.Total + (100 - (document.Total % 100));

            document.Payments.Add(new Payment(new PaymentType("Cash"), totalTendered));

            // The sample document goes to the receipt handler for the given printer. Nothing
            // prints if no handler exists for its type.
            var printerHandler = PrinterHandlerFactory.GetReceiptPrinterHandler(printer.Settings.PrinterType);

            if (printerHandler != null)
                printerHandler.PrintTestPage(document, printer);
        }
        #endregion        
    }
}
