/*
 * Fills FastReport templates for three service printouts (estimate, kitchen ticket and cash-out
 * report) and hands each one to the IPrintService resolved from the container. Every method
 * follows the same order. It loads the template through the inherited LoadReport, which also fits
 * it to the printer. It builds a DataSet whose Translation table carries translated labels and
 * adds the data tables the template binds to. It then registers the set under a fixed name and
 * prints with the printer's name and copy count. Subclasses only choose the template names, and
 * the report and DataSet are disposed when printing returns.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Handlers;
using FastReport;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brinevex.Pos.Print.Handlers
{
    /// <summary>
    /// Implements IServicePrinterHandler on top of the template loading and caching inherited from
    /// TemplatePrinterHandlerBase.
    /// </summary>
    public abstract class ServiceTemplatePrinterHandlerBase : TemplatePrinterHandlerBase, IServicePrinterHandler
    {
        /// <summary>
        /// Template names are resolved to local files by ReportFileHelper together with
        /// IsRightToLeft; each must name a template that binds to the tables and registration name
        /// its method builds.
        /// </summary>
        protected abstract string EstimateTemplateName { get; }
        protected abstract string KitchenTicketTemplateName { get; }
        protected abstract string UserCashOutTemplateName { get; }

        /// <summary>
        /// Only the Translation table is registered; the order itself reaches the report solely as
        /// the "Id" entry in the payload Parameters.
        /// </summary>
        public void PrintEstimate(Order order, IPrinter printer)
        {
            // LoadReport returns a new Report instance on every call, whether built from the file
            // or from the prepared cache, so disposing it here leaves the cache intact.
            using (var report = LoadReport(ReportFileHelper.GetLocalFileName(EstimateTemplateName, IsRightToLeft), printer))
            using (var dataSet = new DataSet("Order"))
            {
                // Translation holds a single row of label strings plus the header, the footer and
                // their centering flags, all taken from the printer settings.
                var dataTable = new DataTable("Translation");
                dataTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("Estimate", typeof(string)),
                    new DataColumn("User", typeof(string)),
                    new DataColumn("OrderNumber", typeof(string)),
                    new DataColumn("Time", typeof(string)),
                    new DataColumn("Discount", typeof(string)),
                    new DataColumn("Total", typeof(string)),
                    new DataColumn("Header", typeof(string)),
                    new DataColumn("Footer", typeof(string)),
                    new DataColumn("IsHeaderCentered", typeof(bool)),
                    new DataColumn("IsFooterCentered", typeof(bool))
                });

                DataRow translationRow = dataTable.NewRow();
                translationRow["Estimate"] = TranslationService.GetTranslation("Order.Print.Estimate");
                translationRow["User"] = TranslationService.GetTranslation("Order.Print.User");
                // The number label depends on IsUsingFloorPlans: with floor plans the order is
                // labelled by table, otherwise by number.
                translationRow["OrderNumber"] = TranslationService.GetTranslation(ApplicationData.Instance.IsUsingFloorPlans ? "Order.Print.Table" : "Order.Print.Number");
                translationRow["Time"] = TranslationService.GetTranslation("Order.Print.Time");
                translationRow["Total"] = TranslationService.GetTranslation("Order.Print.Estimate.Total");
                translationRow["Discount"] = TranslationService.GetTranslation("Order.Print.Estimate.Discount");
                translationRow["Header"] = StringHelper.TrimToNull(printer.Settings.Header);
                translationRow["Footer"] = StringHelper.TrimToNull(printer.Settings.Footer);
                // Templates receive alignment as flags: only Center gives true, so every other
                // alignment value prints as not centered.
                translationRow["IsHeaderCentered"] = printer.Settings.HeaderAlignment == PrintLineAlignment.Center;
                translationRow["IsFooterCentered"] = printer.Settings.FooterAlignment == PrintLineAlignment.Center;
                dataTable.Rows.Add(translationRow);

                dataSet.Tables.Add(dataTable);

                // The template's data sources must use the name "Order", matching this
                // registration.
                report.RegisterData(dataSet, "Order");


                // The print service is resolved on every call and the dialog is suppressed, so the
                // job goes straight to the configured printer.
                BrinevexContainer.Resolve<IPrintService>()
                    .Print(new PrintPayload
                    {
                        Parameters = new Dictionary<string, object>
                        {
                            { "Id", order.Id }
                        },
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        OverrideFont = false,
                        ShowPrintDialog = false
                    },
                    report);
            }
        }

        /// <summary>
        /// items must contain at least one entry, because First throws InvalidOperationException on
        /// an empty sequence before anything is printed. The order number and round shown on the
        /// ticket come from the first item only.
        /// </summary>
        public void PrintKitchenTicket(IEnumerable<OrderItem> items, IPrinter printer)
        {
            using (var report = LoadReport(ReportFileHelper.GetLocalFileName(KitchenTicketTemplateName, IsRightToLeft), printer))
            using (var dataSet = new DataSet("KitchenTicket"))
            {
                var dataTable = new DataTable("Translation");
                dataTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("User", typeof(string)),
                    new DataColumn("NumberAndRound", typeof(string)),
                    new DataColumn("Time", typeof(string)),
                    new DataColumn("Header", typeof(string)),
                    new DataColumn("Footer", typeof(string)),
                    new DataColumn("IsHeaderCentered", typeof(bool)),
                    new DataColumn("IsFooterCentered", typeof(bool))
                });

                DataRow translationRow = dataTable.NewRow();
                translationRow["User"] = TranslationService.GetTranslation("Order.Print.User");
                translationRow["NumberAndRound"] = TranslationService.GetTranslation(ApplicationData.Instance.IsUsingFloorPlans ? "Order.Print.Kitchen.TableAndRound" : "Order.Print.Kitchen.NumberAndRound");
                translationRow["Time"] = TranslationService.GetTranslation("Order.Print.Time");
                translationRow["Header"] = StringHelper.TrimToNull(printer.Settings.Header);
                translationRow["Footer"] = StringHelper.TrimToNull(printer.Settings.Footer);
                translationRow["IsHeaderCentered"] = printer.Settings.HeaderAlignment == PrintLineAlignment.Center;
                translationRow["IsFooterCentered"] = printer.Settings.FooterAlignment == PrintLineAlignment.Center;
                dataTable.Rows.Add(translationRow);

                dataSet.Tables.Add(dataTable);

                var orderTable = new DataTable("Order");
                orderTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("User", typeof(string)),
                    new DataColumn("Number", typeof(string)),
                    new DataColumn("RoundNumber", typeof(string))
                });

                DataRow orderRow = orderTable.NewRow();

                var firstItem = items.First();

                // The ticket names the user currently in the session, not a user stored on the
                // order items.
                orderRow["User"] = Session.Get<User>().FullName;
                orderRow["Number"] = firstItem.OrderNumber;
                orderRow["RoundNumber"] = firstItem.RoundNumber;
                orderTable.Rows.Add(orderRow);

                dataSet.Tables.Add(orderTable);

                var dataItems = new DataTable("Items");
                dataItems.Columns.AddRange(new DataColumn[] {
                    new DataColumn("Name", typeof(string)),
                    new DataColumn("Comment", typeof(string)),
                    new DataColumn("Quantity", typeof(decimal)),
                });

                foreach (var item in items)
                {
                    DataRow itemRow = dataItems.NewRow();

                    // Product is cast to PosItem, so an item whose product is another type throws
                    // InvalidCastException and aborts the ticket.
                    itemRow["Name"] = ((PosItem)item.Product).Name;
                    // Comment segments are separated by '|'. They are split, empty pieces are
                    // dropped and the rest are rejoined with newlines, so "No onion||Extra sauce"
                    // prints as the two lines "No onion" and "Extra sauce". A null or empty
                    // comment stores null, while a comment of only bars, such as "||", stores an
                    // empty string.
                    itemRow["Comment"] = !string.IsNullOrEmpty(item.Comment) ? string.Join("\n", item.Comment.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries)) : null;
                    itemRow["Quantity"] = item.Quantity;
                    dataItems.Rows.Add(itemRow);
                }

                dataSet.Tables.Add(dataItems);

                // Registered as "KitchenTicket"; the template must bind to that name and to the
                // Translation, Order and Items tables.
                report.RegisterData(dataSet, "KitchenTicket");

                // Unlike PrintEstimate, no parameters are passed; everything the ticket shows is
                // in the registered DataSet.
                BrinevexContainer.Resolve<IPrintService>()
                    .Print(new PrintPayload
                    {
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        OverrideFont = false,
                        ShowPrintDialog = false
                    },
                    report);
            }
        }

        /// <summary>
        /// Builds three tables: translated labels, one ShiftReport row with the totals, and one
        /// Payments row per payment in the shift report.
        /// </summary>
        public void PrintCashOutReport(ShiftReport shiftReport, CashRegister cashRegister, IPrinter printer)
        {
            using (var report = LoadReport(ReportFileHelper.GetLocalFileName(UserCashOutTemplateName, IsRightToLeft), printer))
            using (var dataSet = new DataSet("CashOut"))
            {
                var dataTable = new DataTable("Translation");
                dataTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("CashOutTitle", typeof(string)),
                    new DataColumn("Total", typeof(string)),
                    new DataColumn("User", typeof(string)),
                    new DataColumn("Manager", typeof(string))
                });

                DataRow translationRow = dataTable.NewRow();

                translationRow["CashOutTitle"] = TranslationService.GetTranslation("Closing.Print.User.Report.Header");
                translationRow["Total"] = TranslationService.GetTranslation("Closing.Print.User.Report.Total");
                translationRow["User"] = TranslationService.GetTranslation("Closing.Print.User.Report.User");
                translationRow["Manager"] = TranslationService.GetTranslation("Closing.Print.User.Report.User.ClosedBy");
                dataTable.Rows.Add(translationRow);

                dataSet.Tables.Add(dataTable);

                var shiftReportTable = new DataTable("ShiftReport");
                shiftReportTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("BusinessDay", typeof(System.DateTime)),
                    new DataColumn("User", typeof(string)),
                    new DataColumn("Total", typeof(decimal)),
                    new DataColumn("AdminUser", typeof(string)),
                    new DataColumn("CashRegister", typeof(string))

                });

                DataRow shiftReportRow = shiftReportTable.NewRow();

                // The business day comes from the session, not from shiftReport.
                shiftReportRow["BusinessDay"] = Session.BusinessDay;
                shiftReportRow["User"] = shiftReport.User.FullName;
                shiftReportRow["Total"] = shiftReport.Total;
                // AdminUser is the session's current user, while User above is the owner of the
                // shift report.
                shiftReportRow["AdminUser"] = Session.Get<User>().FullName;
                shiftReportRow["CashRegister"] = cashRegister.Name;
                shiftReportTable.Rows.Add(shiftReportRow);

                dataSet.Tables.Add(shiftReportTable);

                var paymentsTable = new DataTable("Payments");
                paymentsTable.Columns.AddRange(new DataColumn[] {
                    new DataColumn("Name", typeof(string)),
                    new DataColumn("Amount", typeof(decimal))
                });
                // An empty Payments collection leaves the table without rows, and the report is
                // still printed.
                foreach (var payment in shiftReport.Payments)
                {
                    DataRow paymentTypeRow = paymentsTable.NewRow();

                    paymentTypeRow["Name"] = payment.PaymentType.Name;
                    paymentTypeRow["Amount"] = payment.Amount;
                    paymentsTable.Rows.Add(paymentTypeRow);
                }

                dataSet.Tables.Add(paymentsTable);

                // Registered as "CashOut", the name the cash-out template must use.
                report.RegisterData(dataSet, "CashOut");

                BrinevexContainer.Resolve<IPrintService>()
                    .Print(new PrintPayload
                    {
                        PrinterName = printer.Settings.PrinterName,
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        OverrideFont = false,
                        ShowPrintDialog = false
                    }, report);
            }
        }
    }
}
