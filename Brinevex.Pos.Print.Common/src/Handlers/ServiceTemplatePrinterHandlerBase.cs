/*
 * Prints the same three service documents through FastReport templates instead of building text.
 * Each method loads the template named by an abstract property through LoadReport, which fits the
 * page to the subclass's PaperWidth and the printer margins. The method then fills a DataSet with
 * labels, settings and document data, registers it on the report and hands the report to the
 * resolved IPrintService. The print service counts copies through NumberOfCopies, so nothing here
 * loops. The report and the dataset are disposed once the print call returns.
 */
using System;
using System.Data;
using System.Linq;
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using FastReport;

namespace Brinevex.Pos.Print.Common.Handlers
{
    /// <summary>
    /// Generic service handler for printing templates.
    /// </summary>
    public abstract class ServiceTemplatePrinterHandlerBase : TemplatePrinterHandlerBase, IServicePrinterHandler
    {
        #region IServicePrinterHandler

        /// <summary>
        /// The estimate dataset holds only labels and printer settings. The order is identified by
        /// its Uid, passed as the Id parameter of the print payload.
        /// </summary>
        public void PrintEstimate(Order order, IPrinter printer)
        {
            // LoadReport fetches the template cached for the current language and reportName, and
            // resizes it when PaperWidth differs or a margin is set.
            using (var report = LoadReport(printer, EstimateTemplateName))
            {
                // Data.
                using (var dataSet = new DataSet("Order"))
                {
                    // Translation
                    var translates = new DataTable("Translation");

                    // A one-row table of labels and settings, which the template reads by these
                    // column names.
                    translates.Columns.AddRange(new[] {
                                                          new DataColumn("Estimate", typeof(string)),
                                                          new DataColumn("User", typeof(string)),
                                                          new DataColumn("OrderNumber", typeof(string)),
                                                          new DataColumn("Time", typeof(string)),
                                                          new DataColumn("Discount", typeof(string)),
                                                          new DataColumn("Total", typeof(string)),
                                                          new DataColumn("Header", typeof(string)),
                                                          new DataColumn("Footer", typeof(string)),
                                                          new DataColumn("IsHeaderCentered", typeof(bool)),
                                                          new DataColumn("IsFooterCentered", typeof(bool)),
                                                      });

                    var translationRow = translates.NewRow();

                    // The labels are stored as raw translations. The text handler uses these same
                    // keys as format strings with {0}, so filling in any placeholder is left to
                    // the template.
                    translationRow["Estimate"] = TranslationService.GetTranslation("Order.Print.Estimate");
                    translationRow["User"] = TranslationService.GetTranslation("Order.Print.User");
                    translationRow["OrderNumber"] = TranslationService.GetTranslation("Order.Print.Number");
                    translationRow["Time"] = TranslationService.GetTranslation("Order.Print.Time");
                    translationRow["Total"] = TranslationService.GetTranslation("Order.Print.Estimate.Total");
                    translationRow["Discount"] = TranslationService.GetTranslation("Order.Print.Estimate.Discount");

                    translationRow["Header"] = StringHelper.TrimToNull(printer.Settings.Header);
                    translationRow["Footer"] = StringHelper.TrimToNull(printer.Settings.Footer);

                    // Alignment is passed as flags instead of being applied here, so the template
                    // decides the layout of a centered header or footer.
                    translationRow["IsHeaderCentered"] = printer.Settings.HeaderAlignment == PrintLineAlignment.Center;
                    translationRow["IsFooterCentered"] = printer.Settings.FooterAlignment == PrintLineAlignment.Center;

                    translates.Rows.Add(translationRow);

                    dataSet.Tables.Add(translates);

                    // Pass data to report
                    report.RegisterData(dataSet, "Order");

                    // The service is resolved on each call. No dialog is shown, and the copy count
                    // is handed to the service.
                    BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload
                    {
                        Parameters = new System.Collections.Generic.Dictionary<string, object>
                        {
                            { "Id", order.Uid }
                        },
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        ShowPrintDialog = false
                    }, report);
                }
            }
        }

        /// <summary>
        /// Builds three tables: labels and settings, a one-row Order table taken from the first
        /// item, and one Items row per item.
        /// </summary>
        public void PrintKitchenTicket(System.Collections.Generic.IEnumerable<OrderItem> items, IPrinter printer)
        {
            using (var report = LoadReport(printer, KitchenTicketTemplateName))
            {
                // Data
                using (var dataSet = new DataSet("KitchenTicket"))
                {
                    // Translation
                    var translates = new DataTable("Translation");

                    translates.Columns.AddRange(new[]
                                                {
                                                    new DataColumn("User", typeof(string)),
                                                    new DataColumn("NumberAndRound", typeof(string)),
                                                    new DataColumn("Time", typeof(string)),
                                                    new DataColumn("Header", typeof(string)),
                                                    new DataColumn("Footer", typeof(string)),
                                                    new DataColumn("IsHeaderCentered", typeof(bool)),
                                                    new DataColumn("IsFooterCentered", typeof(bool)),
                                                });

                    var translationRow = translates.NewRow();

                    translationRow["User"] = TranslationService.GetTranslation("Order.Print.User");
                    translationRow["NumberAndRound"] = TranslationService.GetTranslation("Order.Print.Kitchen.NumberAndRound");
                    translationRow["Time"] = TranslationService.GetTranslation("Order.Print.Time");

                    translationRow["Header"] = StringHelper.TrimToNull(printer.Settings.Header);
                    translationRow["Footer"] = StringHelper.TrimToNull(printer.Settings.Footer);

                    translationRow["IsHeaderCentered"] = printer.Settings.HeaderAlignment == PrintLineAlignment.Center;
                    translationRow["IsFooterCentered"] = printer.Settings.FooterAlignment == PrintLineAlignment.Center;

                    translates.Rows.Add(translationRow);

                    dataSet.Tables.Add(translates);

                    // Order
                    var orderTable = new DataTable("Order");

                    orderTable.Columns.AddRange(new[]
                                                {
                                                    new DataColumn("User", typeof (string)),
                                                    new DataColumn("Number", typeof (string)),
                                                    new DataColumn("RoundNumber", typeof (string)),
                                                });

                    var orderRow = orderTable.NewRow();

                    // With no items, First throws InvalidOperationException before anything is
                    // printed. The first item's number and round stand for the whole ticket.
                    var firstItem = items.First();

                    // The user on the ticket is the session user.
                    orderRow["User"] = Session.Get<User>().FullName;
                    orderRow["Number"] = firstItem.OrderNumber;
                    orderRow["RoundNumber"] = firstItem.RoundNumber;

                    orderTable.Rows.Add(orderRow);

                    dataSet.Tables.Add(orderTable);

                    var table = new DataTable("Items");

                    table.Columns.AddRange(new[]
                    {
                        new DataColumn("Name", typeof(string)),
                        new DataColumn("Comment", typeof(string)),
                        new DataColumn("Quantity", typeof(decimal))
                    });

                    foreach (var item in items)
                    {
                        var itemRow = table.NewRow();

                        itemRow["Name"] = item.Product.Name;
                        itemRow["Comment"] = item.Comment;
                        // Quantity stays a decimal, so its formatting is left to the template.
                        itemRow["Quantity"] = item.Quantity;

                        table.Rows.Add(itemRow);
                    }

                    dataSet.Tables.Add(table);

                    // Pass data to report
                    report.RegisterData(dataSet, "KitchenTicket");

                    // No parameters are passed, because all of the ticket's data is in the
                    // registered dataset.
                    BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload
                    {
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        ShowPrintDialog = false
                    }, report);
                }
            }
        }

        /// <summary>
        /// Builds labels, one ShiftReport row and one Payments row per payment, and then prints
        /// through the print service.
        /// </summary>
        public void PrintCashOutReport(ShiftReport shiftReport, CashRegister cashRegister, IPrinter printer)
        {
            using (var report = LoadReport(printer, UserCashOutTemplateName))
            {
                // Data
                using (var dataSet = new DataSet("CashOut"))
                {
                    // Translation
                    var translates = new DataTable("Translation");

                    translates.Columns.AddRange(new[] {
                                                          new DataColumn("CashOutTitle", typeof(string)),
                                                          new DataColumn("Total", typeof(string)),
                                                          new DataColumn("User", typeof(string)),
                                                          new DataColumn("Manager", typeof(string)),
                                                      });

                    var translationRow = translates.NewRow();

                    translationRow["CashOutTitle"] = TranslationService.GetTranslation("Closing.Print.User.Report.Header");
                    translationRow["Total"] = TranslationService.GetTranslation("Closing.Print.User.Report.Total");
                    translationRow["User"] = TranslationService.GetTranslation("Closing.Print.User.Report.User");
                    translationRow["Manager"] = TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy");

                    translates.Rows.Add(translationRow);

                    dataSet.Tables.Add(translates);

                    var reportTable = new DataTable("ShiftReport");

                    reportTable.Columns.AddRange(new[]
                    {
                        new DataColumn("BusinessDay", typeof(DateTime)),
                        new DataColumn("User", typeof(string)),
                        new DataColumn("Total", typeof(decimal)),
                        new DataColumn("AdminUser", typeof(string)),
                        new DataColumn("CashRegister", typeof(string))
                    });

                    var reportRow = reportTable.NewRow();

                    // BusinessDay is stored as a DateTime for the template to format. AdminUser is
                    // the session user, and User is the shift's own user.
                    reportRow["BusinessDay"] = Session.BusinessDay;
                    reportRow["User"] = shiftReport.User.FullName;
                    reportRow["Total"] = shiftReport.Total;
                    reportRow["AdminUser"] = Session.Get<User>().FullName;
                    reportRow["CashRegister"] = cashRegister.Name;

                    reportTable.Rows.Add(reportRow);
                    dataSet.Tables.Add(reportTable);

                    var paymentsTable = new DataTable("Payments");

                    paymentsTable.Columns.AddRange(new[]
                    {
                        new DataColumn("Name", typeof(string)),
                        new DataColumn("Amount", typeof(decimal))
                    });

                    // Payments are copied in the report's order, and an empty list gives an empty
                    // table.
                    foreach (var item in shiftReport.Payments)
                    {
                        var orderRow = paymentsTable.NewRow();

                        orderRow["Name"] = item.PaymentType.Name;
                        orderRow["Amount"] = item.Amount;

                        paymentsTable.Rows.Add(orderRow);
                    }                    

                    dataSet.Tables.Add(paymentsTable);

                    // Pass data to report
                    report.RegisterData(dataSet, "CashOut");

                    BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload
                    {
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        ShowPrintDialog = false
                    }, report);
                }
            }
        }

        #endregion

        #region Abstractions

        /// <summary>
        /// Each subclass names the estimate template. GetReportXml joins the name with the current
        /// language to form the template cache key.
        /// </summary>
        protected abstract string EstimateTemplateName { get; }

        /// <summary>
        /// Template name for kitchen tickets, resolved and cached the same way.
        /// </summary>
        protected abstract string KitchenTicketTemplateName { get; }

        /// <summary>
        /// Template name for the user cash-out report.
        /// </summary>
        protected abstract string UserCashOutTemplateName { get; }

        #endregion
    }
}
