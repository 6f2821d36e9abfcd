/*
 * Renders sales and refund receipts, credit payment receipts, X and Z daily reports and a
 * sold-items report as text for an IPrinter. Some lines are printed directly as formatted output
 * (company name, titles, totals), and the rest is collected in a StringBuilder and sent in one
 * Print call. Each public print method other than the items report runs LoadCurrencyFormats first,
 * so ToMoneyString uses the configured decimal places, and each job is opened with BeginJob and
 * closed with EndJob. PrintReceipt walks a document through header, customer, item, discount, tax,
 * total, payment and footer sections, passing a shared buffer to protected virtual steps inside
 * payload objects so a subclass can replace single sections. Refunds reuse the sale path with a
 * multiplier of -1 that flips the signs of printed quantities and amounts.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    /// <summary>
    /// Receipt printer handler for the EscPos printer type; subclasses change output by overriding
    /// the virtual section writers and the OnBeforeDailyReportPrint hook rather than the public
    /// entry points.
    /// </summary>
    public class EscPosReceiptPrinterHandler : IReceiptPrinterHandler
    {
        /// <summary>
        /// Shared by all instances; only the two daily report entry points write to it, logging the
        /// exception they catch before raising a notification.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<EscPosReceiptPrinterHandler>();

        /// <summary>
        /// Carries the printer and the StringBuilder that the current job is being collected in;
        /// every section writer appends to this same buffer, so text added by one virtual step
        /// appears before the next step's text.
        /// </summary>
        protected abstract class PrintPayloadBase
        {
            public PrintPayloadBase(IPrinter printer, StringBuilder buffer)
            {
                Printer = printer;
                Buffer = buffer;
            }
            public IPrinter Printer { get; }

            public StringBuilder Buffer { get; }
        }
        /// <summary>
        /// Input and running output of PrintReceiptItems: the three totals start at zero and are
        /// filled as items are walked, then PrintReceipt reads ItemsTotal and ItemsSubtotal for a
        /// percent discount and ItemsTotalBeforeDiscount for the savings line.
        /// </summary>
        protected class PrintItemsPayload : PrintPayloadBase
        {
            public PrintItemsPayload(Document document,
                IPrinter printer,
                decimal multiplier,
                StringBuilder buffer) : base(printer, buffer)
            {
                Document = document;
                Multiplier = multiplier;
            }

            public Document Document { get; }
            public decimal Multiplier { get; }
            /// <summary>
            /// Sum of item Total times Multiplier, so it is negative on a refund; it stays zero if
            /// an override of PrintReceiptItems does not add to it.
            /// </summary>
            public decimal ItemsTotal { get; set; }
            public decimal ItemsTotalBeforeDiscount { get; set; }
            public decimal ItemsSubtotal { get; set; }
        }
        /// <summary>
        /// Wraps one document item for GetItemName and PrintItemPriceAndQuantity; unlike the other
        /// payloads it has no printer or buffer, which come from the PrintItemsPayload passed
        /// alongside.
        /// </summary>
        protected class PrintItemPayload
        {
            public PrintItemPayload(DocumentItem item)
            {
                Item = item;
            }

            public DocumentItem Item { get; set; }
        }
        /// <summary>
        /// Shared by PrintSubtotal and PrintTaxes: Taxes are the document's tax amounts from
        /// DocumentService, Subtotal is the absolute document total minus the rounded taxes, and
        /// Multiplier supplies the sign for refund output.
        /// </summary>
        protected class PrintSubtotalPayload : PrintPayloadBase
        {
            public PrintSubtotalPayload(Document document,
                IPrinter printer,
                decimal multiplier,
                StringBuilder buffer,
                List<TaxAmount> taxes,
                decimal subtotal) : base(printer, buffer)
            {
                Multiplier = multiplier;
                Taxes = taxes;
                Document = document;
                Subtotal = subtotal;
            }
            public decimal Multiplier { get; }
            public List<TaxAmount> Taxes { get; }

            public Document Document { get; }

            public decimal Subtotal { get; }
        }

        /// <summary>
        /// Passed to OnBeforeDailyReportPrint once the whole report text is in Buffer, so an
        /// override can append lines before the single Print call.
        /// </summary>
        protected class PrintDailyReportPayload : PrintPayloadBase
        {
            public PrintDailyReportPayload(
                IPrinter printer,
                StringBuilder buffer,
                BusinessDayReport report,
                FiscalReports reportType) : base(printer, buffer)
            {
                Report = report;
                ReportType = reportType;
            }

            public BusinessDayReport Report { get; }

            public FiscalReports ReportType { get; }
        }

        #region Fields
        /// <summary>
        /// Format strings for ToMoneyString, built by LoadCurrencyFormats from the configured
        /// decimal places. They are null until that method first runs, and decimal.ToString with a
        /// null format falls back to the general format. Each print entry point rebuilds them, so a
        /// changed DecimalPlaces setting takes effect on the next print.
        /// </summary>
        private string SYSTEM_CURRENCY_FORMAT;
        private string DEFAULT_CURRENCY_FORMAT;
        #endregion

        #region Properties
        /// <summary>
        /// Resolved from the container on every access, not cached, as is the document service
        /// below.
        /// </summary>
        private static ICompanyService CompanyService => BrinevexContainer.Resolve<ICompanyService>();
        private static ICreditService CreditService => BrinevexContainer.Resolve<ICreditService>();
        #endregion

        #region Services
        private IDocumentService DocumentService => BrinevexContainer.Resolve<IDocumentService>();
        #endregion

        /// <summary>
        /// Fixed printer type this handler serves.
        /// </summary>
        public PosPrinterType PrinterType => PosPrinterType.EscPos;

        /// <summary>
        /// Has no setter, so it is 0 here unless a subclass overrides it.
        /// </summary>
        public virtual int Rank { get; }

        #region Helper methods
        /// <summary>
        /// Picks the currency format ("C" plus decimal places, which adds the current culture's
        /// currency symbol) when UseSystemFormat is set, otherwise the number format ("N", group
        /// separators and no symbol); with 2 decimal places and an en-US culture, 1234.5 prints as
        /// 1,234.50 in the number format.
        /// </summary>
        protected string ToMoneyString(decimal val)
        {
            return val.ToString(Configuration<Config>.Instance.UseSystemFormat ? SYSTEM_CURRENCY_FORMAT : DEFAULT_CURRENCY_FORMAT);
        }

        /// <summary>
        /// Builds both format strings from DecimalPlaces, e.g. 2 gives "C2" and "N2"; it must run
        /// before any ToMoneyString call in a job, which is why the public print methods call it
        /// first.
        /// </summary>
        private void LoadCurrencyFormats()
        {
            this.SYSTEM_CURRENCY_FORMAT = "C" + Configuration<Config>.Instance.DecimalPlaces;
            this.DEFAULT_CURRENCY_FORMAT = "N" + Configuration<Config>.Instance.DecimalPlaces;
        }

        /// <summary>
        /// Prints the company block centred at the top of a job. With formatting enabled, the name
        /// and address are sent at once as their own styled lines, and only tax number, e-mail and
        /// phone collect in builder. Without formatting, every part collects in builder and goes
        /// out as one centred PrintLine at the end. A null addressPattern builds the address from
        /// street, building number, postal code and city; otherwise the company fills in the
        /// pattern.
        /// </summary>
        private static void PrintCompanyHeader(Company company,
            IPrinter printer,
            bool printBitmap,
            string addressPattern)
        {
            // The bitmap needs both the caller's request and the printer setting; daily reports
            // pass true only for Z reports.
            if (printBitmap && printer.Settings.PrintBitmap)
            {
                printer.PrintBitmap();
            }

            StringBuilder builder = new StringBuilder();

            // An empty name prints nothing; with formatting, the name goes out immediately, after
            // a newline, in bold double size, ahead of everything kept in builder.
            if (!string.IsNullOrEmpty(company.Name))
            {
                if (printer.Settings.IsFormattingEnabled)
                {
                    printer.PrintLine("\n" + printer.WrapText(company.Name), PrintLineAlignment.Center, PrintLineFormat.Bold | PrintLineFormat.DoubleHeight | PrintLineFormat.DoubleWidth);
                }
                else
                {
                    builder.AppendLine(printer.WrapText(company.Name));
                }
            }

            if (printer.Settings.IsFormattingEnabled)
            {
                StringBuilder address = new StringBuilder();

                // Any non-null pattern is used, including an empty one; only null falls back to
                // the separate address fields.
                if (addressPattern != null)
                {
                    address.Append(company.GetAddressFromPattern(addressPattern));
                }
                else
                {
                    // Each pair is joined with a space and trimmed, so a missing half leaves no
                    // stray space: street Main with no building number gives Main.
                    if (!string.IsNullOrEmpty(company.StreetName) || !string.IsNullOrEmpty(company.BuildingNumber))
                    {
                        address.Append((company.StreetName + " " + company.BuildingNumber).Trim());
                    }

                    if (!string.IsNullOrEmpty(company.PostalCode) || !string.IsNullOrEmpty(company.City))
                    {
                        // The line break is added only between two non-empty parts, so an address
                        // with just a city has no leading blank line.
                        if (address.Length > 0)
                        {
                            address.Append(Environment.NewLine);
                        }
                        address.Append((company.PostalCode + " " + company.City).Trim());
                    }
                }

                if (address.Length > 0)
                {
                    // Printed centred in double height before builder's lines, so the address
                    // appears above tax number, e-mail and phone.
                    printer.PrintLine(printer.WrapText(address.ToString()), PrintLineAlignment.Center, PrintLineFormat.DoubleHeight);
                }
            }
            else
            {
                if (addressPattern != null)
                {
                    builder.AppendLine(company.GetAddressFromPattern(addressPattern));
                }
                else
                {
                    // Here the street line is ended with a line break, so the postal code and
                    // city go on their own line, as in the formatted branch above.
                    if (!string.IsNullOrEmpty(company.StreetName) || !string.IsNullOrEmpty(company.BuildingNumber))
                    {
                        builder.AppendLine((company.StreetName + " " + company.BuildingNumber).Trim());
                    }

                    if (!string.IsNullOrEmpty(company.PostalCode) || !string.IsNullOrEmpty(company.City))
                    {
                        builder.AppendLine((company.PostalCode + " " + company.City).Trim());
                    }
                }
            }

            if (!string.IsNullOrEmpty(company.TaxNumber))
            {
                // A configured TaxNumberText replaces the translated label; the same "configured
                // text, else translation" fallback is used for every receipt label in this class.
                builder.AppendLine(string.Format("{0}: {1}",
                    Configuration<Config>.Instance.TaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Company.TaxNumber"),
                    company.TaxNumber));
            }

            if (!string.IsNullOrEmpty(company.Email))
            {
                builder.AppendLine(company.Email);
            }

            if (!string.IsNullOrEmpty(company.PhoneNumber))
            {
                builder.AppendLine(company.PhoneNumber);
            }

            // Nothing is printed when builder is empty, e.g. formatting on and no tax number,
            // e-mail or phone.
            if (!string.IsNullOrEmpty(builder.ToString()))
            {
                printer.PrintLine(builder.ToString(), PrintLineAlignment.Center);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Prints an X or Z business-day report. The company header and the title go out as direct
        /// lines; everything else is collected in buffer, passed to OnBeforeDailyReportPrint and
        /// sent in one Print call. Callers must have run LoadCurrencyFormats, as both report entry
        /// points do. Sections come in a fixed order: register and date lines, document range,
        /// starting cash, credit payments by user, sales by user, payment types, refunds,
        /// discounts, tax and, when there is starting cash or credit activity, a total balance.
        /// </summary>
        private void PrintDailyReport(FiscalReports reportType,
            IPrinter printer,
            BusinessDayReport report)
        {
            Company company = CompanyService.GetCompany();

            StringBuilder buffer = new StringBuilder();

            printer.BeginJob();

            // Only a Z report asks for the company bitmap; the address always comes from the
            // company fields because no pattern is passed.
            PrintCompanyHeader(company, printer, reportType.IsZReport(), null);

            PrintHelper.PrintSeparator(printer, '-');

            // The translation key is built from the enum name, so each FiscalReports value needs a
            // matching ReceiptPrinter.DailyReport.<name> entry.
            string title = TranslationService.GetTranslation("ReceiptPrinter.DailyReport." + reportType.ToString());

            printer.PrintLine(title, PrintLineAlignment.Center, PrintLineFormat.Bold | PrintLineFormat.DoubleHeight | PrintLineFormat.DoubleWidth);

            buffer.AppendLine();

            // The register line is skipped when the report has no cash register.
            if (report.CashRegister != null)
            {
                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashRegister"),
                    report.CashRegister.Name));
            }

            buffer.AppendLine(PrintHelper.AddSpaces(
            printer,
            TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Date"),
            report.ReportDate.ToShortDateString()));

            // The time printed is the moment of printing, while the date above comes from the
            // report's ReportDate.
            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Time"),
                DateTime.Now.ToString()));

            // Only Z reports get a report number line.
            if (reportType.IsZReport())
            {
                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.ReportNumber"),
                    report.ReportNumber.ToString()));
            }

            buffer.AppendLine();
            // A missing first or last document number prints N/A, e.g. for a day with no
            // documents.
            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.FromDocument"),
                report.FromDocumentNumber ?? "N/A"));
            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.ToDocument"),
                report.ToDocumentNumber ?? "N/A"));

            // The section is shown only when at least one record has a non-zero Amount, but the
            // figures printed are sums of ActualAmount split by cash-in and cash-out type; records
            // of neither type appear in neither line.
            if ((report.StartingCashRecords != null) && report.StartingCashRecords.Any(x => x.Amount != 0))
            {
                buffer.AppendLine();

                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashIn"),
                    ToMoneyString(report.StartingCashRecords.Where(x => x.StartingCashType == StartingCashType.CashIn)
                        .Sum(x => x.ActualAmount))));
                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashOut"),
                    ToMoneyString(report.StartingCashRecords.Where(x => x.StartingCashType == StartingCashType.CashOut)
                        .Sum(x => x.ActualAmount))));
            }

            // A null or empty collection skips the section; otherwise each user gets a name line,
            // one line per payment and a "= total" line summed from those same payments.
            if (report.CreditPaymentsCollected?.Any() == true)
            {
                buffer.AppendLine();
                buffer.AppendLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CreditPayments"));
                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                foreach (var user in report.CreditPaymentsCollected)
                {
                    decimal total = 0;

                    buffer.AppendLine(user.User.FullName);
                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                    foreach (Payment payment in user.Payments)
                    {
                        buffer.AppendLine(
                            PrintHelper.AddSpaces(
                                printer,
                                payment.PaymentType.Name,
                                ToMoneyString(payment.Amount)));

                        total += payment.Amount;
                    }

                    buffer.AppendLine(PrintHelper.AddSpaces(
                        printer,
                        string.Empty,
                        "= " + ToMoneyString(total)));

                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
                }
            }

            // Label printed in place of a null payment type name in the sales and payment-type
            // sections; the credit and refund sections print the name as is.
            string salesPaymentTypeNotSetLabel = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes.Reconciled");

            buffer.AppendLine();
            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.UserSales"),
                report.SalesCount.ToString()));
            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

            // Same per-user layout as the credit section: a user with Cash 30 and Card 20 gets two
            // payment lines and "= 50.00" in the two-decimal number format.
            foreach (var sale in report.Sales)
            {
                decimal total = 0;

                buffer.AppendLine(sale.User.FullName);
                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                foreach (Payment payment in sale.Payments)
                {
                    buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            payment.PaymentType.Name ?? salesPaymentTypeNotSetLabel,
                            ToMoneyString(payment.Amount)));

                    total += payment.Amount;
                }

                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    string.Empty,
                    "= " + ToMoneyString(total)));

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            }

            buffer.AppendLine();

            // paymentsTotal is summed here from the listed payments rather than read from the
            // report, so the printed total matches the lines above it.
            decimal paymentsTotal = default(decimal);
            buffer.AppendLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes"));
            foreach (var payment in report.Payments)
            {
                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    payment.PaymentType.Name ?? salesPaymentTypeNotSetLabel,
                    ToMoneyString(payment.Amount)));

                paymentsTotal += payment.Amount;
            }

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes.Total"),
                ToMoneyString(paymentsTotal)));

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            buffer.AppendLine();

            // The refund count is printed beside the heading, and refundsTotal adds up the
            // RefundPayments amounts listed below it.
            decimal refundsTotal = default(decimal);
            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Refunds"),
                report.RefundsCount.ToString()));

            foreach (Payment payment in report.RefundPayments)
            {
                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    payment.PaymentType.Name,
                    ToMoneyString(payment.Amount)));

                refundsTotal += payment.Amount;
            }

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Refunds.Total"),
                ToMoneyString(refundsTotal)));

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            buffer.AppendLine();
            buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.DiscountsGranted"),
                    ToMoneyString(report.DiscountsGranted)));
            buffer.AppendLine();

            // First throws InvalidOperationException when TaxReports is empty, so the report must
            // carry at least one tax report; only the first one feeds the tax and total figures.
            TaxReport taxReport = report.TaxReports.First();

            if (taxReport.TaxAmounts.Any())
            {
                buffer.AppendLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TaxCollected"));
                // Taxes with a rate of zero or below are left out of the list, which is sorted by
                // ascending rate; the taxable total, tax and total lines below still come from the
                // whole tax report.
                foreach (TaxAmount tax in taxReport.TaxAmounts.OrderBy(x => x.Tax.Rate).Where(x => x.Tax.Rate > 0))
                {
                    buffer.AppendLine(
                    PrintHelper.AddSpaces(
                        printer,
                        tax.Tax.Name + " (" + tax.Tax.RateDisplay + ")",
                        ToMoneyString(tax.Value.ToValidPrice())));
                }

                buffer.AppendLine();
            }

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));
            buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TaxableTotal"),
                    ToMoneyString(taxReport.TotalBeforeTax)));
            buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Tax"),
                    ToMoneyString(taxReport.TotalTax)));
            buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Total"),
                    ToMoneyString(taxReport.Total)));
            buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));

            // The balance adds the tax report total, the ActualAmount of all starting cash records
            // whatever their type, and the Total of each credit payment group; e.g. total 500,
            // starting cash 50 and credit payments 30 give 580. It prints only when some starting
            // cash Amount is non-zero or credit payments exist.
            if ((report.StartingCashRecords?.Any(x => x.Amount != 0) == true) || (report.CreditPaymentsCollected?.Any() == true))
            {
                decimal totalBalance = taxReport.Total +
                    (report.StartingCashRecords?.Sum(x => x.ActualAmount) ?? 0) +
                    (report.CreditPaymentsCollected?.Sum(x => x.Total) ?? 0);

                buffer.AppendLine(PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TotalBalance"), ToMoneyString(totalBalance)));
                buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));
            }

            // The payload shares buffer, so anything an override appends lands at the end of the
            // report text.
            OnBeforeDailyReportPrint(new PrintDailyReportPayload(printer, buffer, report, reportType));

            printer.Print(buffer.ToString());
            printer.EndJob();

            // Blocks the calling thread for one second after EndJob before the method returns.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Writes each item with a non-zero quantity as a wrapped name line followed by a quantity,
        /// price and total line. It also adds that item's Total, TotalBeforeTax and
        /// TotalBeforeDiscount, each times Multiplier, into the payload. Overrides must keep adding
        /// these totals, because PrintReceipt uses them after this call for a percent discount
        /// amount and for the savings line.
        /// </summary>
        protected virtual void PrintReceiptItems(PrintItemsPayload payload)
        {
            // Zero-quantity items are neither printed nor counted in the totals; on a refund,
            // Multiplier -1 makes the totals negative, e.g. two items with a total of 10 each give
            // ItemsTotal -20.
            foreach (DocumentItem documentItem in payload.Document.Items.Where(x => x.Quantity != 0))
            {
                payload.ItemsTotal += documentItem.Total * payload.Multiplier;
                payload.ItemsSubtotal += documentItem.TotalBeforeTax * payload.Multiplier;
                payload.ItemsTotalBeforeDiscount += documentItem.TotalBeforeDiscount * payload.Multiplier;

                PrintItemPayload itemPayload = new PrintItemPayload(documentItem);

                payload.Buffer.AppendLine(PrintHelper.Wrap(payload.Printer, GetItemName(itemPayload)));

                PrintItemPriceAndQuantity(payload, itemPayload);
            }
        }

        /// <summary>
        /// Prints nothing when the document has no taxes. Subtotal is already an absolute value, so
        /// the sign is added here as a "-" prefix for refunds: a subtotal of 10 prints as -10.00 on
        /// a refund in the number format.
        /// </summary>
        protected virtual void PrintSubtotal(PrintSubtotalPayload payload)
        {
            if (payload.Taxes.Any())
            {
                string subtotalTitle = (Configuration<Config>.Instance.TotalBeforeTaxText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Subtotal")) + ":";

                payload.Buffer.AppendLine(PrintHelper.AddSpaces(
                    payload.Printer,
                    subtotalTitle,
                    string.Format("{0}{1}", payload.Multiplier < 0 ? "-" : string.Empty, ToMoneyString(payload.Subtotal))));
            }
        }

        /// <summary>
        /// One line per tax, lowest rate first, with the amount times Multiplier so refunds show
        /// negative tax. When PrintTaxName is set, the label is the tax name alone; otherwise it is
        /// the tax label text, the rate display and a colon.
        /// </summary>
        protected virtual void PrintTaxes(PrintSubtotalPayload payload)
        {
            foreach (TaxAmount taxAmount in payload.Taxes.OrderBy(t => t.Tax.Rate))
            {
                bool printTaxPercent = Configuration<Config>.Instance.PrintTaxName;

                if (printTaxPercent)
                {
                    string taxTitle = taxAmount.Tax.Name;

                    payload.Buffer.AppendLine(PrintHelper.AddSpaces(
                        payload.Printer,
                        taxTitle,
                        ToMoneyString(taxAmount.Value * payload.Multiplier)));
                }
                else
                {
                    string taxTitle = (Configuration<Config>.Instance.TaxPercentText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Tax")) + " " + taxAmount.Tax.RateDisplay + ":";

                    payload.Buffer.AppendLine(PrintHelper.AddSpaces(
                        payload.Printer,
                        taxTitle,
                        ToMoneyString(taxAmount.Value * payload.Multiplier)));
                }
            }
        }

        /// <summary>
        /// Empty by default; it runs after the report text is complete and before it is printed.
        /// </summary>
        protected virtual void OnBeforeDailyReportPrint(PrintDailyReportPayload payload)
        {
        }

        /// <summary>
        /// Appends the product's non-empty tax codes in brackets, comma-separated and in the
        /// product's tax order: product Bread with codes A and B gives "Bread (A,B)", and with no
        /// codes the bare name is returned.
        /// </summary>
        protected virtual string GetItemName(PrintItemPayload itemPayload)
        {
            string itemNameText = itemPayload.Item.Product.Name;

            if (itemPayload.Item.Product.Taxes.Any(x => !string.IsNullOrEmpty(x.Code)))
            {
                itemNameText += " (" + string.Join(",", itemPayload.Item.Product.Taxes.Where(x => !string.IsNullOrEmpty(x.Code)).Select(x => x.Code)) + ")";
            }

            return itemNameText;
        }

        /// <summary>
        /// Builds the left column from the signed quantity, an optional unit name, the unit price
        /// and an optional discount, and the right column from the signed line total; e.g. quantity
        /// 2, unit kg, price 3.00 and a 10 percent discount give "2 kg x 3.00 (-10%)" against the
        /// item's total.
        /// </summary>
        protected virtual void PrintItemPriceAndQuantity(PrintItemsPayload payload,
            PrintItemPayload itemPayload)
        {
            // The unit is added only when the setting is on and the unit name is non-empty; a null
            // MeasurementUnit gives no unit.
            string measurementUnitText = Configuration<Config>.Instance.PrintMeasurementUnit &&
                                         !string.IsNullOrEmpty(itemPayload.Item.Product.MeasurementUnit?.Name)
                                             ? " " + itemPayload.Item.Product.MeasurementUnit?.Name
                                             : string.Empty;

            // Quantity keeps up to four decimals and drops trailing zeros, so 1.5 prints 1.5, or
            // -1.5 on a refund. UseTaxInclusiveSalesPrice picks a tax-inclusive or pre-tax price
            // here, and the same switch picks the total below, so both columns agree.
            string itemPriceString =
                (itemPayload.Item.Quantity * payload.Multiplier).ToString("0.####") +
                    measurementUnitText + " x " + ToMoneyString(ApplicationData.Instance.UseTaxInclusiveSalesPrice ? itemPayload.Item.Price : itemPayload.Item.PriceBeforeTax);

            if (itemPayload.Item.Discount.IsSet())
            {
                // Percent discounts print the value with up to two decimals and a % sign, and
                // other discount types print as a money amount; either way the value sits inside
                // "(-...)".
                itemPriceString += " (-" +
                    (itemPayload.Item.Discount.DiscountType == DiscountType.Percent
                        ? itemPayload.Item.Discount.Value.ToString("0.##") + "%"
                        : ToMoneyString(itemPayload.Item.Discount.Value)) + ")";
            }

            string itemTotalString = ToMoneyString((ApplicationData.Instance.UseTaxInclusiveSalesPrice ? itemPayload.Item.Total :
                itemPayload.Item.TotalBeforeTax) * payload.Multiplier);

            payload.Buffer.AppendLine(PrintHelper.AddSpaces(payload.Printer, itemPriceString, itemTotalString));
        }

        /// <summary>
        /// With formatting enabled, the total is printed at once as a bold double-size line and
        /// buffer is left untouched, so the caller must print buffer first to keep the order.
        /// Without formatting, the line is appended to buffer and goes out with the rest.
        /// </summary>
        protected virtual void PrintTotal(IPrinter printer,
            StringBuilder buffer,
            decimal total)
        {
            string totalText = (Configuration<Config>.Instance.TotalText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Total")) + ":";

            string lineString = PrintHelper.AddSpaces(printer, totalText, ToMoneyString(total));
            if (printer.Settings.IsFormattingEnabled)
            {
                printer.PrintLine(lineString, PrintLineFormat.Bold | PrintLineFormat.DoubleHeight | PrintLineFormat.DoubleWidth);
            }
            else
            {
                buffer.AppendLine(lineString);
            }
        }

        /// <summary>
        /// Prints the configured footer with its own alignment; an empty footer setting prints
        /// nothing.
        /// </summary>
        protected virtual void PrintFooter(IPrinter printer)
        {
            if (!string.IsNullOrEmpty(printer.Settings.Footer))
            {
                printer.PrintLine(printer.WrapText(printer.Settings.Footer), printer.Settings.FooterAlignment);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Prints NumberOfCopies complete copies of a sale or refund receipt, each as its own job;
        /// zero copies prints nothing. Within each copy, the header lines and the formatted total
        /// are printed directly and the rest is gathered in buffer. The items step must run before
        /// the discount and savings lines, which read the totals it accumulated.
        /// </summary>
        public virtual void PrintReceipt(Document document, IPrinter printer)
        {
            LoadCurrencyFormats();

            // A document whose type moves stock in (back to the shop) is a refund; a null document
            // type is always printed as a sale.
            bool isRefund = document.DocumentType != null && document.DocumentType.StockDirection == StockDirection.In;

            // Every printed amount and quantity on a refund is multiplied by -1; e.g. a refund
            // with a document total of 25 prints a total of -25.
            decimal multiplier = isRefund ? -1 : 1;

            // Fetched once and reused for every copy.
            Company company = CompanyService.GetCompany();

            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                }

                // The address pattern is looked up for every copy and used both for the company
                // header and for the customer address.
                var addressPattern = BrinevexContainer.Resolve<ITemplateService>().GetTemplate("Address.Pattern");

                PrintCompanyHeader(company, printer, true, addressPattern);

                StringBuilder buffer = new StringBuilder();

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                string receiptNumberText = null;

                if (isRefund)
                {
                    // Refunds use their own number label and sales use the receipt-number label;
                    // both prefer a configured text.
                    receiptNumberText = Configuration<Config>.Instance.RefundNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.RefundNumber");
                }
                else
                {
                    receiptNumberText = Configuration<Config>.Instance.ReceiptNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Number");
                }

                // ShortReceiptNumber keeps only the text after the last '-': POS-1-42 becomes 42.
                // A number without '-' stays whole, because LastIndexOf returns -1 and nothing is
                // removed.
                string documentNumber = Configuration<Config>.Instance.ShortReceiptNumber ? document.Number.Remove(0, document.Number.LastIndexOf("-") + 1) : document.Number;

                buffer.AppendLine(receiptNumberText + ": " + documentNumber);

                // A referenced document number is shown under the receipt-number label, so a
                // refund lists both its own number and the referenced one.
                if (!string.IsNullOrEmpty(document.ReferenceDocumentNumber))
                {
                    buffer.AppendLine(
                        string.Format("{0}: {1}",
                            Configuration<Config>.Instance.ReceiptNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Number"),
                            document.ReferenceDocumentNumber));
                }

                // The leading newline leaves a blank line before the creation date and time.
                buffer.AppendLine(string.Format("\n{0}", document.DateCreated.ToString()));

                // A null user or an empty name skips the line.
                if (!string.IsNullOrEmpty(document.User?.FullName))
                {
                    buffer.AppendLine(string.Format("{0}: {1}",
                        Configuration<Config>.Instance.UserText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.User"), document.User.FullName));
                }

                // The due date appears only for documents whose PaidStatus is Unpaid.
                if (document.PaidStatus == PaidStatus.Unpaid)
                {
                    buffer.AppendLine(string.Format("{0}: {1}",
                        Configuration<Config>.Instance.DueDateText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.DueDate"), document.DueDate.ToShortDateString()));
                }

                // The order number needs both the setting and a non-empty number.
                if (Configuration<Config>.Instance.PrintOrderNumber && !string.IsNullOrEmpty(document.OrderNumber))
                {
                    buffer.AppendLine(string.Format("{0}: {1}",
                        Configuration<Config>.Instance.OrderNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.OrderNumber"), document.OrderNumber));
                }

                // The customer block is skipped when there is no customer and for the default
                // customer. Each detail is switched by CustomerDetails; name and address print
                // "---" when empty, and the other four also need a non-empty value.
                if (IsCustomerSelected(document))
                {
                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                    buffer.AppendLine(
                        string.Format(
                            "{0}:",
                            Configuration<Config>.Instance.CustomerText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer")));

                    if (Configuration<Config>.Instance.CustomerDetails.Name)
                    {
                        buffer.AppendLine(document.Customer.Name ?? "---");
                    }

                    if (Configuration<Config>.Instance.CustomerDetails.Address)
                    {
                        // With the label on, the address goes on the line after "label:"; an
                        // address that TrimToNull turns into null prints "---".
                        if (Configuration<Config>.Instance.CustomerDetails.AddressLabel)
                        {
                            buffer.AppendLine(string.Format("{0}:\n{1}",
                                Configuration<Config>.Instance.CustomerAddressText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Address"),
                                    StringHelper.TrimToNull(document.Customer.GetAddressFromPattern(addressPattern))
                                    ?? "---"));
                        }
                        else
                        {
                            buffer.AppendLine(StringHelper.TrimToNull(document.Customer.GetAddressFromPattern(addressPattern)) ?? "---");
                        }
                    }

                    if (Configuration<Config>.Instance.CustomerDetails.TaxNumber && !string.IsNullOrEmpty(document.Customer.TaxNumber))
                    {
                        if (Configuration<Config>.Instance.CustomerDetails.TaxNumberLabel)
                        {
                            buffer.AppendLine(string.Format("{0}: {1}",
                                Configuration<Config>.Instance.CustomerTaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.TaxNumber"),
                                document.Customer.TaxNumber ?? "---"));
                        }
                        else
                        {
                            buffer.AppendLine(document.Customer.TaxNumber);
                        }
                    }

                    if (Configuration<Config>.Instance.CustomerDetails.Code && !string.IsNullOrEmpty(document.Customer.Code))
                    {
                        if (Configuration<Config>.Instance.CustomerDetails.CodeLabel)
                        {
                            buffer.AppendLine(string.Format("{0}: {1}",
                                Configuration<Config>.Instance.CustomerCodeText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Code"),
                                document.Customer.Code));
                        }
                        else
                        {
                            buffer.AppendLine(document.Customer.Code);
                        }
                    }

                    if (Configuration<Config>.Instance.CustomerDetails.PhoneNumber && !string.IsNullOrEmpty(document.Customer.PhoneNumber))
                    {
                        if (Configuration<Config>.Instance.CustomerDetails.PhoneNumberLabel)
                        {
                            buffer.AppendLine(string.Format("{0}: {1}",
                                Configuration<Config>.Instance.CustomerPhoneNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.PhoneNumber"),
                                document.Customer.PhoneNumber));
                        }
                        else
                        {
                            buffer.AppendLine(document.Customer.PhoneNumber);
                        }
                    }

                    if (Configuration<Config>.Instance.CustomerDetails.Email && !string.IsNullOrEmpty(document.Customer.Email))
                    {
                        if (Configuration<Config>.Instance.CustomerDetails.EmailLabel)
                        {
                            buffer.AppendLine(string.Format("{0}: {1}",
                                Configuration<Config>.Instance.CustomerEmailText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Email"),
                                document.Customer.Email));
                        }
                        else
                        {
                            buffer.AppendLine(document.Customer.Email);
                        }
                    }
                }

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                // The same buffer travels inside the payload, so the item lines follow the header
                // text already collected.
                PrintItemsPayload itemsPayload = new PrintItemsPayload(document, printer, multiplier, buffer);

                PrintReceiptItems(itemsPayload);

                // PrintItemsQuantity switches between summing quantities and counting items with a
                // non-zero quantity: items of quantity 2, 3 and 0 give 5 or 2.
                if (Configuration<Config>.Instance.PrintItemsCount)
                {
                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                    buffer.AppendLine(string.Format("{0}: {1}", Configuration<Config>.Instance.ItemsCountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.ItemsCount"),
                        Configuration<Config>.Instance.PrintItemsQuantity ? document.Items.Sum(x => x.Quantity) : document.Items.Count(x => x.Quantity != 0)));
                }

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));

                // Tax amounts come from DocumentService by document Id, not from the items, and
                // feed both the subtotal and PrintTaxes.
                List<TaxAmount> taxes = DocumentService.GetDocumentTaxes(document.Id).ToList();

                // Subtracts each tax's Round() value from the document total and takes the
                // absolute value: a total of 12.10 with taxes 1.10 and 1.00 gives 10.00. Printing
                // code adds the sign itself.
                decimal subtotal = Math.Abs(document.Total - taxes.Sum(x => x.Value.Round()));

                // For a percent discount the amount is derived. After-tax rules take |ItemsTotal|
                // minus |document total| (items 50 and total 45 give 5); other rules take
                // |ItemsSubtotal| minus |subtotal|. A non-percent discount prints its stored
                // Value. Sales show the amount with a "-" prefix and refunds without one.
                if (document.Discount.IsSet())
                {
                    if (document.Discount.DiscountType == DiscountType.Percent)
                    {
                        decimal discountValue = document.Discount.DiscountApplyRule == DiscountApplyRule.AfterTax
                            ? Math.Abs(itemsPayload.ItemsTotal) - Math.Abs(document.Total)
                            : Math.Abs(itemsPayload.ItemsSubtotal) - Math.Abs(subtotal);

                        // The percent uses decimal's default ToString, so a stored 10 gives
                        // "(10%):" and a stored 10.50 gives "(10.50%):".
                        string discountPercentString = string.Format("({0}%):", document.Discount.Value);

                        buffer.AppendLine(PrintHelper.AddSpaces(
                        printer,
                        string.Format("{0}{1}", Configuration<Config>.Instance.DiscountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Discount"), discountPercentString),
                        string.Format("{0}{1}", multiplier > 0 ? "-" : string.Empty, ToMoneyString(discountValue))));
                    }
                    else
                    {
                        buffer.AppendLine(PrintHelper.AddSpaces(
                        printer,
                        (Configuration<Config>.Instance.DiscountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Discount")) + ":",
                        string.Format("{0}{1}", multiplier > 0 ? "-" : string.Empty, ToMoneyString(document.Discount.Value))));
                    }

                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
                }

                // Subtotal and taxes print only when PrintTaxes is on, and PrintSubtotal also
                // skips itself when there are no taxes.
                if (Configuration<Config>.Instance.PrintTaxes)
                {
                    PrintSubtotalPayload subtotalPayload = new PrintSubtotalPayload(document, printer, multiplier, buffer, taxes, subtotal);

                    PrintSubtotal(subtotalPayload);
                    PrintTaxes(subtotalPayload);
                }

                // With formatting on, everything collected so far is printed now, so that
                // PrintTotal's direct bold line lands after it; without formatting, buffer keeps
                // growing and the total line becomes part of it.
                if (printer.Settings.IsFormattingEnabled)
                {
                    printer.Print(buffer.ToString());
                }

                PrintTotal(printer, buffer, document.Total * multiplier);

                // Clearing only when formatting is on keeps the lines printed above from going out
                // a second time in the final Print; without formatting they still have to go out
                // there.
                if (printer.Settings.IsFormattingEnabled)
                {
                    buffer.Clear();
                }

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));

                // Each payment prints with its type name and its amount times the multiplier.
                foreach (Payment payment in document.Payments)
                {
                    buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            payment.PaymentType.Name + ":",
                            ToMoneyString(payment.Amount * multiplier)));
                }

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                // Payments are split by whether their type marks the document paid; both sums use
                // raw amounts and get their sign only when printed.
                decimal paidAmount = document.Payments.Where(x => x.PaymentType.MarkAsPaid).Sum(x => x.Amount);
                decimal dueAmount = document.Payments.Where(x => !x.PaymentType.MarkAsPaid).Sum(x => x.Amount);

                // Change is the rounded sum of all payments minus the rounded document total: 20
                // paid on a 17.50 total gives 2.50. It prints only for sales and only when
                // positive.
                decimal changeAmount = (paidAmount + dueAmount).Round() - document.Total.Round();

                if (paidAmount > 0)
                {
                    buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            string.Format("{0}:", Configuration<Config>.Instance.PaidAmountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.PaidAmount")),
                            ToMoneyString(paidAmount * multiplier)));
                }

                if (dueAmount > 0)
                {
                    buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            string.Format("{0}:", Configuration<Config>.Instance.AmountDueText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.AmountDue")),
                            ToMoneyString(dueAmount * multiplier)));
                }

                if (!isRefund && changeAmount > 0)
                {
                    buffer.AppendLine(
                        PrintHelper.AddSpaces(printer, string.Format("{0}:", Configuration<Config>.Instance.ChangeAmountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Change")),
                            ToMoneyString(changeAmount)));
                }

                // Savings compare the signed pre-discount item totals with the signed document
                // total: items worth 60 before discount on a sale totalling 50 give 10. Nothing
                // prints unless the result is above zero.
                decimal totalSavings = itemsPayload.ItemsTotalBeforeDiscount - document.Total * multiplier;

                if (totalSavings > 0)
                {
                    buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                    buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            (Configuration<Config>.Instance.TotalSavingsText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.TotalSavings")) + ":",
                            ToMoneyString(totalSavings)));
                }

                // The outstanding balance needs the setting and a customer other than the default
                // one; CreditService is asked once per copy, and only a positive balance prints.
                if (Configuration<Config>.Instance.PrintOutstandingBalance && IsCustomerSelected(document))
                {
                    decimal balance = CreditService.GetBalance(document.Customer);

                    if (balance > 0)
                    {
                        buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                        buffer.AppendLine(
                            PrintHelper.AddSpaces(
                                printer,
                                (Configuration<Config>.Instance.OutstandingBalanceText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.OustandingBalance")) + ":",
                                ToMoneyString(balance)));
                    }
                }

                // A note is wrapped and set off by a blank line at the end of the text.
                if (!string.IsNullOrEmpty(document.Note))
                {
                    buffer.AppendLine();
                    buffer.AppendLine(printer.WrapText(document.Note));
                }

                // Sends the collected text in one call: the whole receipt when formatting is off,
                // or the part after the total when it is on.
                printer.Print(buffer.ToString());

                // After an empty line, the QR code is made from the full document number, not the
                // shortened one.
                if (printer.Settings.PrintBarcode)
                {
                    printer.PrintLine(string.Empty);

                    printer.PrintQRCode(document.Number, 6);
                }

                PrintFooter(printer);

                printer.EndJob();
            }
        }

        /// <summary>
        /// True only for a customer with a non-null Id that differs from the default customer's Id,
        /// so sales to the default customer get no customer block or balance line.
        /// </summary>
        private static bool IsCustomerSelected(Document document)
        {
            return document.Customer?.Id != null && !Singleton<CustomerFacade>.Instance.DefaultCustomer.Id.Equals(document.Customer.Id);
        }

        /// <summary>
        /// Prints sold quantities grouped by group name and then item by item, under the business
        /// day date, the current time and reportNumber. It formats no money, so it does not call
        /// LoadCurrencyFormats.
        /// </summary>
        public void PrintItemsReport(List<SoldItem> items, int reportNumber, IPrinter printer)
        {
            StringBuilder buffer = new StringBuilder();

            // Items are ordered and grouped by group name, and a null name forms its own group.
            // The query is evaluated when the loop below walks it; two Drinks items of 2 and 1.5
            // give one Drinks line showing 3.5.
            var itemGroups = items
                .OrderBy(item => item.Group?.Name)
                .GroupBy(item => item.Group?.Name)
                .Select(g => new
                {
                    Group = g.Key,
                    Quantity = g.Sum(x => x.Quantity)
                });

            printer.BeginJob();
            printer.PrintLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items"), PrintLineAlignment.Center, PrintLineFormat.Bold | PrintLineFormat.DoubleHeight | PrintLineFormat.DoubleWidth);

            buffer.AppendLine();

            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Date"),
                Session.BusinessDay.ToShortDateString()));

            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Time"),
                DateTime.Now.ToString()));

            buffer.AppendLine(PrintHelper.AddSpaces(
                printer,
                TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.ReportNumber"),
                reportNumber.ToString()));

            buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));

            buffer.AppendLine();

            buffer.AppendLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Groups"));
            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            foreach (var group in itemGroups)
            {
                // A group with no name is labeled with the Products translation; quantities show
                // up to three decimals.
                buffer.AppendLine(
                    PrintHelper.AddSpaces(
                    printer,
                    group.Group ?? TranslationService.GetTranslation("Products"),
                    group.Quantity.ToString("0.###")));
            }
            buffer.AppendLine();

            buffer.AppendLine(TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Products"));
            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            // Products print in the order given, not sorted by group.
            foreach (SoldItem item in items)
            {
                buffer.AppendLine(
                    PrintHelper.AddSpaces(
                        printer,
                        item.Name,
                        item.Quantity.ToString("0.###"),
                        true));
            }
            buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));
            // The count is the number of entries in items, not the sum of their quantities: three
            // entries of 2, 1 and 4 give 3.
            buffer.AppendLine(
                PrintHelper.AddSpaces(
                    printer,
                    TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Count") + ":",
                    items.Count.ToString()));

            string printString = buffer.ToString();

            printer.Print(printString);

            printer.EndJob();
        }

        #region Reporting
        /// <summary>
        /// Fetches the current business-day report for the requested type and prints it. Any
        /// exception in fetching or printing is logged and shown as an error notification queued on
        /// the WPF application's dispatcher. The exception is not rethrown, so the caller returns
        /// normally.
        /// </summary>
        public void PrintXZReport(FiscalReports reportType,
            IPrinter printer)
        {
            // This runs before the try block, so an exception here is not caught below.
            LoadCurrencyFormats();

            try
            {
                BusinessDayReport report = BrinevexContainer.Resolve<IReportingService>().GetBusinessDayReport(reportType);

                PrintDailyReport(reportType, printer, report);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // BeginInvoke queues the publish on the dispatcher's thread and does not wait for
                // it.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message,
                        NotificationMessageType.Error));
                }));
            }
        }
        #endregion

        /// <summary>
        /// Prints the given document exactly like a receipt, including all configured copies.
        /// </summary>
        public virtual void PrintTestPage(Document document, IPrinter printer)
        {
            PrintReceipt(document, printer);
        }

        /// <summary>
        /// Prints a stored Z report looked up by its number, always titled and laid out as a Z
        /// report. Failures are logged and the notification is published straight away on the
        /// calling thread, not through the dispatcher as in PrintXZReport.
        /// </summary>
        public void PrintZReport(ZReport zReport, IPrinter printer)
        {
            // As in PrintXZReport, this runs outside the try block.
            LoadCurrencyFormats();

            try
            {
                BusinessDayReport report = BrinevexContainer.Resolve<IReportingService>().GetBusinessDayReport(zReport.Number);

                PrintDailyReport(FiscalReports.ZReport, printer, report);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
            }
        }

        /// <summary>
        /// Prints NumberOfCopies receipts for a credit payment. Each has the header and company
        /// block as on sales receipts, the current time and the session user, and the customer's
        /// details under the same CustomerDetails switches. One block follows per settled document,
        /// then the amount paid and the customer's balance. The customer block is printed without
        /// an IsCustomerSelected check, so summary.Customer must be set.
        /// </summary>
        public void PrintCreditPaymentReceipt(CreditPaymentSummary summary, IPrinter printer)
        {
            LoadCurrencyFormats();

            Company company = CompanyService.GetCompany();

            for (int i = 0; i < printer.Settings.NumberOfCopies; i++)
            {
                printer.BeginJob();

                if (!string.IsNullOrEmpty(printer.Settings.Header))
                {
                    printer.PrintLine(printer.WrapText(printer.Settings.Header), printer.Settings.HeaderAlignment);
                }

                var addressPattern = BrinevexContainer.Resolve<ITemplateService>().GetTemplate("Address.Pattern");

                PrintCompanyHeader(company, printer, true, addressPattern);

                StringBuilder buffer = new StringBuilder();

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                buffer.AppendLine(Configuration<Config>.Instance.ReceiptNumberText ?? TranslationService.GetTranslation("Print.Labels.Documents.CreditPayments.PaymentReceipt"));

                buffer.AppendLine(string.Format("\n{0}", DateTime.Now.ToString()));

                // The session user is inserted through string.Format, so the text shown is
                // whatever that User's ToString returns.
                buffer.AppendLine(string.Format("{0}: {1}", Configuration<Config>.Instance.UserText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.User"), Session.Get<User>()));

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                buffer.AppendLine(
                       string.Format(
                           "{0}:",
                           Configuration<Config>.Instance.CustomerText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer")));

                if (Configuration<Config>.Instance.CustomerDetails.Name)
                {
                    buffer.AppendLine(summary.Customer.Name ?? "---");
                }

                if (Configuration<Config>.Instance.CustomerDetails.Address)
                {
                    if (Configuration<Config>.Instance.CustomerDetails.AddressLabel)
                    {
                        buffer.AppendLine(string.Format("{0}:\n{1}",
                            Configuration<Config>.Instance.CustomerAddressText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Address"),
                                StringHelper.TrimToNull(summary.Customer.GetAddressFromPattern(addressPattern))
                                ?? "---"));
                    }
                    else
                    {
                        buffer.AppendLine(StringHelper.TrimToNull(summary.Customer.GetAddressFromPattern(addressPattern)) ?? "---");
                    }
                }

                if (Configuration<Config>.Instance.CustomerDetails.TaxNumber && !string.IsNullOrEmpty(summary.Customer.TaxNumber))
                {
                    if (Configuration<Config>.Instance.CustomerDetails.TaxNumberLabel)
                    {
                        buffer.AppendLine(string.Format("{0}: {1}",
                            Configuration<Config>.Instance.CustomerTaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.TaxNumber"),
                            summary.Customer.TaxNumber ?? "---"));
                    }
                    else
                    {
                        buffer.AppendLine(summary.Customer.TaxNumber);
                    }
                }

                if (Configuration<Config>.Instance.CustomerDetails.Code && !string.IsNullOrEmpty(summary.Customer.Code))
                {
                    if (Configuration<Config>.Instance.CustomerDetails.CodeLabel)
                    {
                        buffer.AppendLine(string.Format("{0}: {1}",
                            Configuration<Config>.Instance.CustomerCodeText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Code"),
                            summary.Customer.Code));
                    }
                    else
                    {
                        buffer.AppendLine(summary.Customer.Code);
                    }
                }

                if (Configuration<Config>.Instance.CustomerDetails.PhoneNumber && !string.IsNullOrEmpty(summary.Customer.PhoneNumber))
                {
                    if (Configuration<Config>.Instance.CustomerDetails.PhoneNumberLabel)
                    {
                        buffer.AppendLine(string.Format("{0}: {1}",
                            Configuration<Config>.Instance.CustomerPhoneNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.PhoneNumber"),
                            summary.Customer.PhoneNumber));
                    }
                    else
                    {
                        buffer.AppendLine(summary.Customer.PhoneNumber);
                    }
                }

                if (Configuration<Config>.Instance.CustomerDetails.Email && !string.IsNullOrEmpty(summary.Customer.Email))
                {
                    if (Configuration<Config>.Instance.CustomerDetails.EmailLabel)
                    {
                        buffer.AppendLine(string.Format("{0}: {1}",
                            Configuration<Config>.Instance.CustomerEmailText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Email"),
                            summary.Customer.Email));
                    }
                    else
                    {
                        buffer.AppendLine(summary.Customer.Email);
                    }
                }

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '-'));

                buffer.AppendLine(TranslationService.GetTranslation("Print.Labels.Documents.CreditPayments.PaymentReceipt"));
                buffer.AppendLine();

                // Each document gets its number and date on one line, then its total, original
                // amount due, amount paid and remaining balance, and a blank line.
                foreach (CreditPaymentSummaryDocument document in summary.Documents)
                {
                    buffer.AppendLine(PrintHelper.AddSpaces(printer, document.Number, document.Date.ToShortDateString()));
                    buffer.AppendLine(PrintHelper.AddSpaces(printer, TranslationService.GetTranslation("Print.Labels.General.Total") + ":", ToMoneyString(document.Total)));
                    buffer.AppendLine(PrintHelper.AddSpaces(printer, TranslationService.GetTranslation("Print.Labels.Documents.CreditPayments.PaymentDetails.OriginalAmountDue") + ":", ToMoneyString(document.PreviousBalance)));
                    buffer.AppendLine(PrintHelper.AddSpaces(printer, TranslationService.GetTranslation("Print.Labels.Documents.Invoice.PaidAmount") + ":", ToMoneyString(document.PaidAmount)));
                    buffer.AppendLine(PrintHelper.AddSpaces(printer, TranslationService.GetTranslation("Print.Labels.Documents.CreditPayments.PaymentDetails.Remaining") + ":", ToMoneyString(document.Balance)));
                    buffer.AppendLine();
                }

                // Asked from CreditService once per copy and printed below as the outstanding
                // balance.
                decimal availableBalance = CreditService.GetBalance(summary.Customer);

                buffer.AppendLine(PrintHelper.GetSeparator(printer, '='));

                // total amount paid
                buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            TranslationService.GetTranslation("Print.Labels.Documents.CreditPayments.TotalAmountPaid") + ":",
                            ToMoneyString(summary.Payment.Amount)));

                // outstanding balance
                buffer.AppendLine(
                        PrintHelper.AddSpaces(
                            printer,
                            TranslationService.GetTranslation("Print.Labels.Documents.Invoice.OutstandingBalance") + ":", ToMoneyString(availableBalance)));

                // There is no formatted total on this receipt, so the whole text goes out in one
                // Print before the footer.
                printer.Print(buffer.ToString());

                PrintFooter(printer);

                printer.EndJob();
            }
        }
    }
}
