/*
 * Fills report templates with receipt, test page, items, X/Z and credit payment data and sends
 * them to the print service. Each public print method loads a template through the base class's
 * LoadReport and builds a DataSet of named tables, several of them from the shared static helpers
 * for payments, label translations and printer options. It registers that DataSet on the report
 * under a fixed alias and hands the report to IPrintService with a PrintPayload. Receipts and the
 * test page finish in PrintReceiptInternal, which adds the per-document template parameters. The
 * X/Z reports go through PrintDailyReportFromTemplate, and their exceptions are logged and shown
 * as notifications. Template names are virtual so derived handlers can swap files, while the
 * DataSet names and aliases stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Handlers;
using FastReport;
using Report = FastReport.Report;

namespace Brinevex.Pos.ReceiptPrinter.Handlers
{
    /// <summary>
    /// Provides printing capabilities using report templates.
    /// </summary>
    public abstract class ReceiptTemplatePrinterHandlerBase : TemplatePrinterHandlerBase, IReceiptPrinterHandler
    {
        /// <summary>
        /// Used both as the default receipt template file name and as the DataSet name and
        /// registration alias in PrintReceipt and PrintTestPage. Overriding ReceiptTemplateName
        /// changes only the file, so templates still read their data under this alias.
        /// </summary>
        private const string RECEIPT_TEMPLATE_NAME = "Receipt";
        /// <summary>
        /// Default file name for the test page; unlike the other names it includes a folder part.
        /// </summary>
        private const string TEST_PAGE_TEMPLATE = "Demo\\DemoReceipt";
        /// <summary>
        /// Besides being the default file name, this string names the items report DataSet, its
        /// registration alias and the title column of its Translation table, so editing it changes
        /// all three together.
        /// </summary>
        private const string ITEMS_REPORT_TEMPLATE = "ItemsReport";
        /// <summary>
        /// Default template for PrintXZReport; PrintZReport uses ZReportCopyTemplateName instead.
        /// </summary>
        private const string Z_REPORT_TEMPLATE = "XZReport";
        /// <summary>
        /// Default credit payment template, and also the DataSet name and registration alias for
        /// that report.
        /// </summary>
        private const string CREDIT_PAYMENT_TEMPLATE = "CreditPayment";

        /// <summary>
        /// One logger shared by all instances and derived handlers. It records template resolution
        /// errors in PrintReceipt and exceptions caught in the X/Z methods.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<ReceiptTemplatePrinterHandlerBase>();

        #region Utility

        /// <summary>
        /// Builds the Payment table with one row per document payment, in the order of
        /// document.Payments. A document with no payments gives an empty table with the same three
        /// columns. Each payment must have a PaymentType, whose Name and MarkAsPaid flag are copied
        /// next to the amount.
        /// </summary>
        private static DataTable GetPaymentsDataTable(Document document)
        {
            DataTable table = new DataTable("Payment");
            table.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("Name", typeof(string)),
                new DataColumn("Amount", typeof(decimal)),
                new DataColumn("MarkAsPaid", typeof(bool))
            });


            document.Payments.ForEach((payment) =>
            {
                DataRow paymentRow = table.NewRow();
                paymentRow["Name"] = payment.PaymentType.Name;
                paymentRow["Amount"] = payment.Amount;
                paymentRow["MarkAsPaid"] = payment.PaymentType.MarkAsPaid;

                table.Rows.Add(paymentRow);
            });

            return table;
        }

        /// <summary>
        /// Builds a one-row Translation table of label texts for receipt templates. Each column
        /// takes the configured text when it is not null and otherwise the translation for its key,
        /// so a configured empty string still replaces the translation. Configuration names do not
        /// always match the columns: Subtotal reads TotalBeforeTaxText and Tax reads
        /// TaxPercentText. Adding a label needs both a column here and an assignment below, since
        /// both are keyed by name.
        /// </summary>
        private static DataTable GetTranslationDataTable()
        {
            DataTable documentTable = new DataTable("Translation");

            documentTable.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("CompanyTaxNumber", typeof(string)),
                new DataColumn("Customer", typeof(string)),
                new DataColumn("CustomerAddress", typeof(string)),
                new DataColumn("CustomerTaxNumber", typeof(string)),
                new DataColumn("CustomerCode", typeof(string)),
                new DataColumn("CustomerPhoneNumber", typeof(string)),
                new DataColumn("CustomerEmail", typeof(string)),
                new DataColumn("Number", typeof(string)),
                new DataColumn("RefundNumber", typeof(string)),
                new DataColumn("OrderNumber", typeof(string)),
                new DataColumn("ItemsCount", typeof(string)),
                new DataColumn("Discount", typeof(string)),
                new DataColumn("Subtotal", typeof(string)),
                new DataColumn("Tax", typeof(string)),
                new DataColumn("Total", typeof(string)),
                new DataColumn("PaidAmount", typeof(string)),
                new DataColumn("AmountDue", typeof(string)),
                new DataColumn("DueDate", typeof(string)),
                new DataColumn("User", typeof(string)),
                new DataColumn("Change", typeof(string)),
                new DataColumn("TotalSavings", typeof(string)),
                new DataColumn("OutstandingBalance", typeof(string))
            });

            DataRow translationRow = documentTable.NewRow();

            //Use custom name if set
            translationRow["CompanyTaxNumber"] = Configuration<Config>.Instance.TaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Company.TaxNumber");
            translationRow["Customer"] = Configuration<Config>.Instance.CustomerText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer");
            translationRow["CustomerAddress"] = Configuration<Config>.Instance.CustomerAddressText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Address");
            translationRow["CustomerTaxNumber"] = Configuration<Config>.Instance.CustomerTaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.TaxNumber");
            translationRow["CustomerCode"] = Configuration<Config>.Instance.CustomerCodeText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Code");
            translationRow["CustomerPhoneNumber"] = Configuration<Config>.Instance.CustomerPhoneNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.PhoneNumber");
            translationRow["CustomerEmail"] = Configuration<Config>.Instance.CustomerEmailText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customer.Email");
            translationRow["Number"] = Configuration<Config>.Instance.ReceiptNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Number");
            translationRow["RefundNumber"] = Configuration<Config>.Instance.RefundNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.RefundNumber");
            translationRow["OrderNumber"] = Configuration<Config>.Instance.OrderNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.OrderNumber");
            translationRow["ItemsCount"] = Configuration<Config>.Instance.ItemsCountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.ItemsCount");
            translationRow["Subtotal"] = Configuration<Config>.Instance.TotalBeforeTaxText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Subtotal");
            translationRow["Tax"] = Configuration<Config>.Instance.TaxPercentText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Tax");
            translationRow["Discount"] = Configuration<Config>.Instance.DiscountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Discount");
            translationRow["Total"] = Configuration<Config>.Instance.TotalText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Total");
            translationRow["PaidAmount"] = Configuration<Config>.Instance.PaidAmountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.PaidAmount");
            translationRow["AmountDue"] = Configuration<Config>.Instance.AmountDueText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.AmountDue");
            translationRow["DueDate"] = Configuration<Config>.Instance.DueDateText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.DueDate");
            translationRow["User"] = Configuration<Config>.Instance.UserText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.User");
            translationRow["Change"] = Configuration<Config>.Instance.ChangeAmountText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Change");
            translationRow["TotalSavings"] = Configuration<Config>.Instance.TotalSavingsText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.TotalSavings");
            translationRow["OutstandingBalance"] = Configuration<Config>.Instance.OutstandingBalanceText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.OutstandingBalance");

            documentTable.Rows.Add(translationRow);

            return documentTable;
        }

        /// <summary>
        /// Builds a one-row Options table of bool switches and header/footer text for the template.
        /// Customer detail flags and the tax name and unit flags come from the plugin
        /// configuration. Barcode, alignment and header/footer come from the given printer's
        /// settings, and the tax pricing flags come from ApplicationData, so the same template can
        /// print differently per printer.
        /// </summary>
        private static DataTable GetOptionsDataTable(IPrinter printer)
        {
            DataTable optionsTable = new DataTable("Options");

            optionsTable.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("PrintCustomerName", typeof(bool)),
                new DataColumn("PrintCustomerAddress", typeof(bool)),
                new DataColumn("PrintCustomerTaxNumber", typeof(bool)),
                new DataColumn("PrintCustomerCode", typeof(bool)),
                new DataColumn("PrintCustomerPhoneNumber", typeof(bool)),
                new DataColumn("PrintCustomerEmail", typeof(bool)),
                new DataColumn("PrintCustomerAddressLabel", typeof(bool)),
                new DataColumn("PrintCustomerTaxNumberLabel", typeof(bool)),
                new DataColumn("PrintCustomerCodeLabel", typeof(bool)),
                new DataColumn("PrintCustomerPhoneNumberLabel", typeof(bool)),
                new DataColumn("PrintCustomerEmailLabel", typeof(bool)),
                new DataColumn("PrintBarcode", typeof(bool)),
                new DataColumn("PrintTaxName", typeof(bool)),
                new DataColumn("PrintMeasurementUnit", typeof(bool)),
                new DataColumn("IsHeaderCentered", typeof(bool)),
                new DataColumn("IsFooterCentered", typeof(bool)),
                new DataColumn("IsTaxInclusivePrice", typeof(bool)),
                new DataColumn("IsTaxBeforeDiscount", typeof(bool)),
                new DataColumn("Header", typeof(string)),
                new DataColumn("Footer", typeof(string))
            });

            // One row only, and each of the 20 columns declared above is assigned below.
            DataRow optionsRow = optionsTable.NewRow();
            optionsRow["PrintCustomerName"] = Configuration<Config>.Instance.CustomerDetails.Name;
            optionsRow["PrintCustomerCode"] = Configuration<Config>.Instance.CustomerDetails.Code;
            optionsRow["PrintCustomerTaxNumber"] = Configuration<Config>.Instance.CustomerDetails.TaxNumber;
            optionsRow["PrintCustomerAddress"] = Configuration<Config>.Instance.CustomerDetails.Address;
            optionsRow["PrintCustomerPhoneNumber"] = Configuration<Config>.Instance.CustomerDetails.PhoneNumber;
            optionsRow["PrintCustomerEmail"] = Configuration<Config>.Instance.CustomerDetails.Email;
            optionsRow["PrintCustomerCodeLabel"] = Configuration<Config>.Instance.CustomerDetails.CodeLabel;
            optionsRow["PrintCustomerTaxNumberLabel"] = Configuration<Config>.Instance.CustomerDetails.TaxNumberLabel;
            optionsRow["PrintCustomerAddressLabel"] = Configuration<Config>.Instance.CustomerDetails.AddressLabel;
            optionsRow["PrintCustomerPhoneNumberLabel"] = Configuration<Config>.Instance.CustomerDetails.PhoneNumberLabel;
            optionsRow["PrintCustomerEmailLabel"] = Configuration<Config>.Instance.CustomerDetails.EmailLabel;
            optionsRow["PrintBarcode"] = printer.Settings.PrintBarcode;
            optionsRow["PrintTaxName"] = Configuration<Config>.Instance.PrintTaxName;
            optionsRow["PrintMeasurementUnit"] = Configuration<Config>.Instance.PrintMeasurementUnit;
            // Alignment is reduced to a bool: Center gives true, and every other alignment value
            // gives false.
            optionsRow["IsHeaderCentered"] = printer.Settings.HeaderAlignment == PrintLineAlignment.Center;
            optionsRow["IsFooterCentered"] = printer.Settings.FooterAlignment == PrintLineAlignment.Center;
            optionsRow["IsTaxInclusivePrice"] = ApplicationData.Instance.UseTaxInclusiveSalesPrice;
            // True only for the AfterTax rule (tax first, then the discount); the other rule is
            // passed to the template as false.
            optionsRow["IsTaxBeforeDiscount"] = ApplicationData.Instance.DiscountApplyRule == DiscountApplyRule.AfterTax;
            // Header and footer text pass through TrimToNull before reaching the template.
            optionsRow["Header"] = printer.Settings.Header.TrimToNull();
            optionsRow["Footer"] = printer.Settings.Footer.TrimToNull();

            optionsTable.Rows.Add(optionsRow);

            return optionsTable;
        }

        #endregion

        /// <summary>
        /// There is no initializer and no setter, so this reads 0 unless a derived handler
        /// overrides it.
        /// </summary>
        public virtual int Rank { get; }

        /// <summary>
        /// Template used by PrintZReport; unless overridden, it returns "ZReport" on each read.
        /// </summary>
        protected virtual string ZReportCopyTemplateName => "ZReport";

        /// <summary>
        /// These template names are virtual so a derived handler can point to other files. The
        /// DataSet names and registration aliases in the print methods keep using the constants.
        /// </summary>
        protected virtual string ReceiptTemplateName { get; } = RECEIPT_TEMPLATE_NAME;

        protected virtual string ItemsReportTemplateName { get; } = ITEMS_REPORT_TEMPLATE;

        protected virtual string ZReportTemplateName { get; } = Z_REPORT_TEMPLATE;

        protected virtual string DemoReceiptTemplateName { get; } = TEST_PAGE_TEMPLATE;

        protected virtual string CreditPaymentTemplateName { get; } = CREDIT_PAYMENT_TEMPLATE;

        #region Reports

        /// <summary>
        /// Prints a sale receipt. ReportFileHelper.Try resolves the template and calls back with
        /// the file name and any exception it hit. On an exception, the error is logged and a
        /// custom template error dialog is shown. A false or null dialog result stops printing,
        /// while true goes on with the fileName given to the callback. The registered data holds
        /// only the Payment, Translation and Options tables; the document reaches the print service
        /// through PrintReceiptInternal's payload, with its Id as a template parameter.
        /// </summary>
        public virtual void PrintReceipt(Document document, IPrinter printer)
        {
            ReportFileHelper.Try(ReceiptTemplateName, IsRightToLeft, (fileName, ex) =>
            {
                if (ex != null)
                {
                    logger.Error(ex);

                    //Show err message
                    if(!BrinevexContainer.Resolve<Pos.Common.IDialogService>().ShowDialog(BrinevexContainer.GetInstance<Pos.Common.Views.ICustomTemplateErrorDialog>()).GetValueOrDefault())
                    {
                        //Cancelled
                        return;
                    }
                }

                // The using blocks dispose the DataSet first and then the report, once
                // PrintReceiptInternal has returned.
                using (var report = LoadReport(fileName, printer))
                {
                    using(var reportData = new DataSet(RECEIPT_TEMPLATE_NAME))
                    {
                        // The tables are added under their own names, Payment, Translation and
                        // Options, which is how templates bind to them.
                        reportData.Tables.Add(GetPaymentsDataTable(document));
                        reportData.Tables.Add(GetTranslationDataTable());
                        reportData.Tables.Add(GetOptionsDataTable(printer));

                        // Templates find these tables under this alias, which stays "Receipt" even
                        // when ReceiptTemplateName is overridden.
                        report.RegisterData(reportData, RECEIPT_TEMPLATE_NAME);

                        PrintReceiptInternal(document, printer, report);
                    }
                }
            });
        }

        /// <summary>
        /// Prints the items report for a business day. It builds a Report table holding the
        /// session's business day and the given report number, and a Translation table of labels.
        /// It adds a Groups table of quantities summed per product group and an Items table with
        /// one row per sold item in input order. An empty list gives empty Groups and Items tables.
        /// The template file name comes directly from GetLocalFileName.
        /// </summary>
        public void PrintItemsReport(List<SoldItem> items, int reportNumber, IPrinter printer)
        {
            // Sorting before grouping keeps the groups in name order, because GroupBy keeps the
            // order in which keys first appear. Items without a group share one null key, which
            // the default string comparer sorts first. Example: Drinks 2, Drinks 3 and an
            // ungrouped item with 1 give (null, 1) and then (Drinks, 5). The query is deferred and
            // runs when the Groups loop below reads it.
            var groups = items.OrderBy(item => item.Group?.Name)
             .GroupBy(item => item.Group?.Name)
             .Select(g => new { Group = g.Key, Quantity = g.Sum(x => x.Quantity) });

            using (var report = LoadReport(ReportFileHelper.GetLocalFileName(ItemsReportTemplateName, IsRightToLeft), printer))
            {
                using (var reportData = new DataSet(ITEMS_REPORT_TEMPLATE))
                {
                    DataTable reportTable = new DataTable("Report");

                    reportTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("BusinessDay", typeof(DateTime)),
                        new DataColumn("ReportNumber", typeof(int))
                    });

                    var reportRow = reportTable.NewRow();
                    // The business day comes from the session, not from the items passed in.
                    reportRow["BusinessDay"] = Session.BusinessDay;
                    reportRow["ReportNumber"] = reportNumber;

                    reportTable.Rows.Add(reportRow);

                    reportData.Tables.Add(reportTable);

                    DataTable translationTable = new DataTable("Translation");

                    translationTable.Columns.AddRange(new DataColumn[]
                    {
                         new DataColumn(ITEMS_REPORT_TEMPLATE, typeof(string)),
                         new DataColumn("BusinessDay",typeof(string)),
                         new DataColumn("Time",typeof(string)),
                         new DataColumn("ReportNumber",typeof(string)),
                         new DataColumn("ProductGroups",typeof(string)),
                         new DataColumn("Products",typeof(string)),
                         new DataColumn("ItemsCount",typeof(string))
                    });

                    var translationRow = translationTable.NewRow();
                    // The title column is named by the ITEMS_REPORT_TEMPLATE constant, so the
                    // template reads the title from the "ItemsReport" column.
                    translationRow[ITEMS_REPORT_TEMPLATE] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items");
                    translationRow["BusinessDay"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Date");
                    translationRow["Time"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Time");
                    translationRow["ReportNumber"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.ReportNumber");
                    translationRow["ProductGroups"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Groups");
                    translationRow["Products"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Products");
                    translationRow["ItemsCount"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Items.Count");

                    translationTable.Rows.Add(translationRow);

                    reportData.Tables.Add(translationTable);

                    DataTable groupTable = new DataTable("Groups");

                    groupTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("Name", typeof(string)),
                        new DataColumn("Quantity", typeof(decimal))
                    });

                    foreach (var group in groups)
                    {
                        var groupRow = groupTable.NewRow();
                        // The null group made up of ungrouped items is printed under the
                        // "Products" translation.
                        groupRow["Name"] = group.Group ?? TranslationService.GetTranslation("Products");
                        groupRow["Quantity"] = group.Quantity;

                        groupTable.Rows.Add(groupRow);
                    }

                    reportData.Tables.Add(groupTable);

                    DataTable itemsTable = new DataTable("Items");

                    itemsTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("Name", typeof(string)),
                        new DataColumn("Quantity", typeof(decimal))
                    });

                    // Items are written unsorted and ungrouped, one row each, even when two items
                    // share a name.
                    foreach (var item in items)
                    {
                        var itemRow = itemsTable.NewRow();
                        itemRow["Name"] = item.Name;
                        itemRow["Quantity"] = item.Quantity;

                        itemsTable.Rows.Add(itemRow);
                    }

                    reportData.Tables.Add(itemsTable);

                    report.RegisterData(reportData, ITEMS_REPORT_TEMPLATE);

                    // Prints straight to the configured printer without a dialog, under a fixed
                    // report name.
                    BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload()
                    {
                        PrinterName = printer.Settings.PrinterName,
                        OverrideFont = false,
                        ShowPrintDialog = false,
                        ReportName = "Items report"
                    }, report);

                    return;
                }
            }
        }

        /// <summary>
        /// Prints an X or Z report, as chosen by reportType, from ZReportTemplateName with no
        /// stored ZReport data. Any exception from loading or printing is logged and shown to the
        /// user rather than rethrown.
        /// </summary>
        public void PrintXZReport(FiscalReports reportType, IPrinter printer)
        {
            try
            {
                PrintDailyReportFromTemplate(reportType, printer, ZReportTemplateName);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // The notification is queued on the application dispatcher with BeginInvoke.
                // Publishing therefore runs on the dispatcher thread, and this method returns
                // without waiting for it.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
                }));
            }
        }

        /// <summary>
        /// Prints a given ZReport from ZReportCopyTemplateName, always with the ZReport type, and
        /// passes the report data on to template preparation. Errors are logged and shown in the
        /// same way as in PrintXZReport.
        /// </summary>
        public void PrintZReport(ZReport report, IPrinter printer)
        {
            try
            {
                PrintDailyReportFromTemplate(FiscalReports.ZReport, printer, ZReportCopyTemplateName, report);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
                }));
            }
        }


        /// <summary>
        /// Prints a test page from the demo template, filled with the given document. Unlike
        /// PrintReceipt, it builds the Document, Items and Taxes tables itself, alongside the
        /// shared Payment, Translation and Options tables. It registers them all under the same
        /// "Receipt" alias and prints through PrintReceiptInternal.
        /// </summary>
        public virtual void PrintTestPage(Document document, IPrinter printer)
        {
            string fileName = ReportFileHelper.GetLocalFileName(DemoReceiptTemplateName, IsRightToLeft);

            //Clear test report cache. 
            ClearCachedReports(fileName);

            // Loading comes after the cache is cleared for this same file name.
            using (var report = LoadReport(fileName, printer))
            {
                //Test does not use an actual document to show some dummy data
                //Instead of creating some stub for Document class which is somewhat complex
                //just build the same structure here

                using (var reportData = new DataSet(RECEIPT_TEMPLATE_NAME))
                {
                    DataTable documentTable = new DataTable("Document");

                    documentTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("Number", typeof(string)),
                        new DataColumn("Date", typeof(DateTime)),
                        new DataColumn("DueDate", typeof(DateTime)),
                        new DataColumn("CustomerName", typeof(string)),
                        new DataColumn("CustomerTaxNumber", typeof(string)),
                        new DataColumn("CustomerCode", typeof(string)),
                        new DataColumn("CustomerPhoneNumber", typeof(string)),
                        new DataColumn("CustomerEmail", typeof(string)),
                        new DataColumn("Note", typeof(string)),
                        new DataColumn("Discount", typeof(decimal)),
                        new DataColumn("DiscountType", typeof(int)),
                        new DataColumn("Total", typeof(decimal)),
                        new DataColumn("PaidStatus", typeof(int)),
                        new DataColumn("DateCreated", typeof(DateTime)),
                        new DataColumn("FirstName", typeof(string)),
                        new DataColumn("LastName", typeof(string)),
                        new DataColumn("CustomerId", typeof(object)),
                        new DataColumn("IsRefund", typeof(bool)),
                        new DataColumn("ReferenceDocumentNumber", typeof(string)),
                        new DataColumn("OrderNumber", typeof(string)),
                        new DataColumn("CustomerStreetName", typeof(string)),
                        new DataColumn("CustomerAdditionalStreetName", typeof(string)),
                        new DataColumn("CustomerBuildingNumber", typeof(string)),
                        new DataColumn("CustomerPostalCode", typeof(string)),
                        new DataColumn("CustomerCity", typeof(string)),
                        new DataColumn("CustomerPlotIdentification", typeof(string)),
                        new DataColumn("CustomerCitySubdivisionName", typeof(string)),
                        new DataColumn("CustomerCountrySubentity", typeof(string)),
                        new DataColumn("CustomerCountry", typeof(string))
                    });

                    // One row copied from the document. When the document has no customer, each
                    // customer field is null.
                    DataRow documentRow = documentTable.NewRow();
                    documentRow["Number"] = document.Number;
                    documentRow["Date"] = document.Date;
                    documentRow["DueDate"] = document.DueDate;
                    documentRow["CustomerName"] = document.Customer?.Name;
                    documentRow["CustomerTaxNumber"] = document.Customer?.TaxNumber;
                    documentRow["CustomerCode"] = document.Customer?.Code;
                    documentRow["CustomerPhoneNumber"] = document.Customer?.PhoneNumber;
                    documentRow["CustomerEmail"] = document.Customer?.Email;
                    documentRow["Note"] = document.Note;
                    documentRow["Discount"] = document.Discount.GetValue();
                    // DiscountType falls back to 0 when the document has no discount object.
                    documentRow["DiscountType"] = document.Discount?.DiscountType ?? 0;
                    documentRow["Total"] = document.Total;
                    documentRow["PaidStatus"] = (int)document.PaidStatus;
                    documentRow["DateCreated"] = document.DateCreated;
                    // The document must have a User: customer fields use null propagation, but the
                    // user names do not.
                    documentRow["FirstName"] = document.User.FirstName;
                    documentRow["LastName"] = document.User.LastName;
                    documentRow["CustomerId"] = document.Customer?.Id;
                    // The refund flag, reference number and order number are fixed rather than
                    // read from the document: not a refund, no reference, and order number "99".
                    documentRow["IsRefund"] = false;
                    documentRow["ReferenceDocumentNumber"] = null;
                    documentRow["OrderNumber"] = "99";
                    documentRow["CustomerStreetName"] = document.Customer?.StreetName;
                    documentRow["CustomerAdditionalStreetName"] = document.Customer?.AdditionalStreetName;
                    documentRow["CustomerBuildingNumber"] = document.Customer?.BuildingNumber;
                    documentRow["CustomerPlotIdentification"] = document.Customer?.PlotIdentification;
                    documentRow["CustomerPostalCode"] = document.Customer?.PostalCode;
                    documentRow["CustomerCity"] = document.Customer?.City;
                    documentRow["CustomerCitySubdivisionName"] = document.Customer?.CitySubdivisionName;
                    documentRow["CustomerCountrySubentity"] = document.Customer?.CountrySubentity;
                    // The country is reduced to its name; a customer without a country gives null.
                    documentRow["CustomerCountry"] = document.Customer?.Country?.Name;

                    documentTable.Rows.Add(documentRow);

                    reportData.Tables.Add(documentTable);

                    DataTable itemsTable = new DataTable("Items");

                    itemsTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("TotalTax",typeof(decimal)),
                        new DataColumn("PriceBeforeTaxWithDiscount",typeof(decimal)),
                        new DataColumn("PriceAfterDocumentDiscount",typeof(decimal)),
                        new DataColumn("Quantity",typeof(decimal)),
                        new DataColumn("MeasurementUnit",typeof(string)),
                        new DataColumn("Price",typeof(decimal)),
                        new DataColumn("PriceBeforeTax",typeof(decimal)),
                        new DataColumn("Total",typeof(decimal)),
                        new DataColumn("Discount",typeof(decimal)),
                        new DataColumn("DiscountType",typeof(int)),
                        new DataColumn("Name",typeof(string)),
                        new DataColumn("TotalBeforeTax",typeof(decimal)),
                        new DataColumn("PriceBeforeTaxAfterDocumentDiscount",typeof(decimal)),
                        new DataColumn("TotalBeforeTaxAfterDocumentDiscount",typeof(decimal)),
                        new DataColumn("TaxCode",typeof(string))
                    });

                    foreach (var item in document.Items)
                    {
                        DataRow itemRow = itemsTable.NewRow();
                        // Tax per line is the difference of the two totals: Total 12.00 and
                        // TotalBeforeTax 10.00 give TotalTax 2.00.
                        itemRow["TotalTax"] = item.Total - item.TotalBeforeTax;
                        itemRow["PriceBeforeTaxWithDiscount"] = item.PriceBeforeTaxWithDiscount;
                        // PriceAfterDocumentDiscount repeats item.Price, and
                        // PriceBeforeTaxAfterDocumentDiscount below repeats
                        // PriceBeforeTaxWithDiscount.
                        itemRow["PriceAfterDocumentDiscount"] = item.Price;
                        itemRow["Quantity"] = item.Quantity;
                        // MeasurementUnit is null when the product has no unit; otherwise its name
                        // passes through TrimToNull.
                        itemRow["MeasurementUnit"] = item.Product.MeasurementUnit?.Name.TrimToNull();
                        itemRow["Price"] = item.Price;
                        itemRow["PriceBeforeTax"] = item.PriceBeforeTax;
                        itemRow["Total"] = item.Total;
                        itemRow["Discount"] = item.Discount.GetValue();
                        itemRow["DiscountType"] = item.Discount?.DiscountType ?? 0;
                        itemRow["Name"] = item.Product.Name;
                        itemRow["TotalBeforeTax"] = item.TotalBeforeTax;
                        itemRow["PriceBeforeTaxAfterDocumentDiscount"] = item.PriceBeforeTaxWithDiscount;
                        // The total after the cart discount comes from the tax handler, which is
                        // given the whole document and item list along with this item.
                        itemRow["TotalBeforeTaxAfterDocumentDiscount"] = TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(document, document.Items, item);
                        // TaxCode is left null on every line.
                        itemRow["TaxCode"] = null;

                        itemsTable.Rows.Add(itemRow);
                    }

                    reportData.Tables.Add(itemsTable);

                    // The shared helpers add the same Payment, Translation and Options tables as
                    // PrintReceipt, so the demo template sees the same labels and options as a
                    // real receipt.
                    reportData.Tables.Add(GetPaymentsDataTable(document));
                    reportData.Tables.Add(GetTranslationDataTable());
                    reportData.Tables.Add(GetOptionsDataTable(printer));

                    DataTable taxesTable = new DataTable("Taxes");

                    taxesTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("Name",typeof(string)),
                        new DataColumn("Rate",typeof(decimal)),
                        new DataColumn("Code",typeof(string)),
                        new DataColumn("IsFixed",typeof(bool)),
                        new DataColumn("Amount",typeof(decimal))
                    });


                    // Collects one TaxAmount per item and tax pair before grouping; an item with
                    // no taxes adds nothing.
                    List<TaxAmount> taxResults = new List<TaxAmount>();

                    //Calc and group taxes
                    foreach (var item in document.Items)
                    {
                        foreach (var tax in item.Taxes)
                        {
                            taxResults.Add(new TaxAmount()
                            {
                                Tax = tax,
                                Value = Brinevex.Pos.Core.TaxHandlerResolver.GetInstance().GetTaxAmount(document, document.Items, item, tax)
                            });
                        }
                    }

                    // Groups by tax Id and sums the amounts, taking the name, rate, code and fixed
                    // flag from the first entry of each group. Example: two items each carrying
                    // tax Id 1, with amounts 1.50 and 0.50, give one row with Amount 2.00. A
                    // document with no taxes gives an empty Taxes table.
                    foreach (var taxAmount in taxResults.GroupBy(tax => tax.Tax.Id).Select(g => new
                    {
                        Name = g.First().Tax.Name,
                        Rate = g.First().Tax.Rate,
                        Code = g.First().Tax.Code,
                        IsFixed = g.First().Tax.IsFixed,
                        Amount = g.Sum(x => x.Value)
                    }))
                    {
                        DataRow taxRow = taxesTable.NewRow();
                        taxRow["Name"] = taxAmount.Name;
                        taxRow["Rate"] = taxAmount.Rate;
                        taxRow["Code"] = taxAmount.Code;
                        taxRow["IsFixed"] = taxAmount.IsFixed;
                        taxRow["Amount"] = taxAmount.Amount;

                        taxesTable.Rows.Add(taxRow);
                    }

                    reportData.Tables.Add(taxesTable);

                    // Registered under the "Receipt" alias, as in PrintReceipt, so the demo
                    // template reads the same table names.
                    report.RegisterData(reportData, RECEIPT_TEMPLATE_NAME);

                    PrintReceiptInternal(document, printer, report);

                    return;
                }
            }
        }

        /// <summary>
        /// Prints a receipt for a credit payment that settles one or more documents of a customer.
        /// The Payment table holds one row with the payment type name, the amount and the full name
        /// of the session's current user. The Document table holds one row per settled document,
        /// with its total, paid amount and balances before and after. The customer's Id reaches the
        /// template as the CustomerId parameter.
        /// </summary>
        public void PrintCreditPaymentReceipt(CreditPaymentSummary paymentSummary, IPrinter printer)
        {
            string fileName = ReportFileHelper.GetLocalFileName(CreditPaymentTemplateName, IsRightToLeft);

            using (var report = LoadReport(fileName, printer))
            {
                using (var reportData = new DataSet(CREDIT_PAYMENT_TEMPLATE))
                {
                    // This Payment table has its own columns (PaymentType, Amount, User),
                    // different from those built by GetPaymentsDataTable.
                    DataTable paymentsTable = new DataTable("Payment");

                    paymentsTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("PaymentType", typeof(string)),
                        new DataColumn("Amount", typeof(decimal)),
                        new DataColumn("User", typeof(string))
                    });

                    DataRow paymentRow = paymentsTable.NewRow();
                    paymentRow["PaymentType"] = paymentSummary.Payment.PaymentType.Name;
                    paymentRow["Amount"] = paymentSummary.Payment.Amount;
                    paymentRow["User"] = Session.Get<User>().FullName;

                    paymentsTable.Rows.Add(paymentRow);

                    reportData.Tables.Add(paymentsTable);

                    // Although the variable is named itemsTable, the table is registered as
                    // "Document", and templates bind to the table name.
                    DataTable itemsTable = new DataTable("Document");

                    itemsTable.Columns.AddRange(new DataColumn[]
                    {
                        new DataColumn("Id", typeof(object)),
                        new DataColumn("Number", typeof(string)),
                        new DataColumn("Date", typeof(DateTime)),
                        new DataColumn("Total", typeof(decimal)),
                        new DataColumn("PaidAmount", typeof(decimal)),
                        new DataColumn("PreviousBalance", typeof(decimal)),
                        new DataColumn("Balance", typeof(decimal)),
                    });

                    // An empty Documents collection gives an empty Document table.
                    foreach (var document in paymentSummary.Documents)
                    {
                        DataRow itemRow = itemsTable.NewRow();
                        itemRow["Id"] = document.Id;
                        itemRow["Number"] = document.Number;
                        itemRow["Date"] = document.Date;
                        itemRow["Total"] = document.Total;
                        itemRow["PaidAmount"] = document.PaidAmount;
                        itemRow["PreviousBalance"] = document.PreviousBalance;
                        itemRow["Balance"] = document.Balance;

                        itemsTable.Rows.Add(itemRow);
                    }

                    reportData.Tables.Add(itemsTable);

                    // The shared Translation and Options tables are included, but there are no
                    // Items or Taxes tables.
                    reportData.Tables.Add(GetTranslationDataTable());
                    reportData.Tables.Add(GetOptionsDataTable(printer));

                    report.RegisterData(reportData, CREDIT_PAYMENT_TEMPLATE);

                    // The report name combines the customer name with today's date in the current
                    // culture's short date format, and the copy count follows the printer
                    // settings.
                    BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload()
                    {
                        Parameters = new Dictionary<string, object>()
                        {
                            { "CustomerId", paymentSummary.Customer.Id }
                        },
                        NumberOfCopies = printer.Settings.NumberOfCopies,
                        PrinterName = printer.Settings.PrinterName,
                        OverrideFont = false,
                        ShowPrintDialog = false,
                        ReportName = $"Credit balance reconcilliation - {paymentSummary.Customer.Name} - {DateTime.Today.ToShortDateString()}"
                    }, report);

                    return;
                }
            }
        }

        #endregion
        #region Utility

        /// <summary>
        /// Builds the parameters every receipt template reads. MoneyFormat is a standard .NET
        /// numeric format string: with 2 decimal places it is "C2" (currency) when UseSystemFormat
        /// is set, and "N2" (number) otherwise. ShowOrderNumber needs both the setting and a
        /// non-empty order number on the document. ShowOutstandingBalance is passed as an int: 0
        /// when the setting is false and 1 otherwise. The method is virtual so derived handlers can
        /// add or change parameters.
        /// </summary>
        protected virtual Dictionary<string, object> GetTemplateParameters(Document document)
        {
            string format = Configuration<Config>.Instance.UseSystemFormat ? $"C{Configuration<Config>.Instance.DecimalPlaces}" : $"N{Configuration<Config>.Instance.DecimalPlaces}";

            return new Dictionary<string, object>()
            {
                { "Id", document.Id },
                { "MoneyFormat", format },
                { "NumberOfDecimalPlaces", FormatProviderResolver.GetInstance().NumberOfDecimalPlacesDisplay },
                { "ShowItemsCount", Configuration<Config>.Instance.PrintItemsCount},
                { "PrintTotalQuantity", Configuration<Config>.Instance.PrintItemsQuantity},
                { "ShowTaxRates", Configuration<Config>.Instance.PrintTaxes},
                { "ShortReceiptNumber", Configuration<Config>.Instance.ShortReceiptNumber},
                { "PriceIncludingTax", ApplicationData.Instance.UseTaxInclusiveSalesPrice},
                { "ShowOrderNumber", Configuration<Config>.Instance.PrintOrderNumber && !string.IsNullOrEmpty(document.OrderNumber)},
                { "IsCopy", document.IsCopy},
                { "PrintMeasurementUnit", Configuration<Config>.Instance.PrintMeasurementUnit},
                { "ShowOutstandingBalance", Configuration<Config>.Instance.PrintOutstandingBalance != false ? 1 : 0},
            };
        }

        /// <summary>
        /// Shared by PrintXZReport and PrintZReport. It loads the named template and lets
        /// ZReportHelper.PrepareTemplate fill it for the report type and the optional ZReport. It
        /// then prints without a dialog, using the enum name of the report type as the report name.
        /// Exceptions are left to the callers, which log and show them.
        /// </summary>
        private void PrintDailyReportFromTemplate(FiscalReports reportType, IPrinter printer, string templateName, ZReport zReport = null)
        {
            using (var report = LoadReport(ReportFileHelper.GetLocalFileName(templateName, IsRightToLeft), printer))
            {
                ZReportHelper.PrepareTemplate(report, reportType, zReport);

                BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload()
                {
                    PrinterName = printer.Settings.PrinterName,
                    ShowPrintDialog = false,
                    OverrideFont = false,
                    ReportName = reportType.ToString()
                }, report);
            }
        }

        /// <summary>
        /// Final step for PrintReceipt and PrintTestPage, which must have registered the report's
        /// data already. It sends the filled report with the parameters from GetTemplateParameters,
        /// the printer's copy count and name, the document number as report name and the document
        /// itself.
        /// </summary>
        private void PrintReceiptInternal(Document document, IPrinter printer, Report report)
        {
            BrinevexContainer.Resolve<IPrintService>().Print(new PrintPayload()
            {
                Parameters = GetTemplateParameters(document),
                NumberOfCopies = printer.Settings.NumberOfCopies,
                PrinterName = printer.Settings.PrinterName,
                OverrideFont = false,
                ShowPrintDialog = false,
                ReportName = document.Number,
                Document = document
            }, report);
        }
        #endregion
    }
}
