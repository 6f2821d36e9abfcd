/*
 * Builds the data a FastReport template needs to print a fiscal daily or Z report, and hands it to
 * the report. It fills a DataSet named "ZReport" with three tables: one row of translated
 * captions, one row with the business day and the Z-report flag, and one row for each tax amount.
 * The tax amounts come from the reporting service resolved from the container, taken either from a
 * stored Z report or from the still-open data. After the data is registered, three report
 * parameters are set: the cash register id and the report's Id and Number.
 */
using System.Data;
using System.Linq;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using FastReport;
using Report = FastReport.Report;

namespace Brinevex.Pos.ReceiptPrinter
{
  /// <summary>
  /// Has no access modifier, so it is internal to this assembly, and it holds only the one static
  /// method below.
  /// </summary>
  class ZReportHelper
  {
    /// <summary>
    /// With zReport null, the report uses the open tax data; otherwise it uses the taxes stored for
    /// that report's number.
    /// </summary>
    internal static void PrepareTemplate(Report report, FiscalReports reportType, ZReport zReport = null)
    {
      using (DataSet ds = new DataSet("ZReport"))
      {
        // The template reads its captions from this single translation row, so every column must
        // be filled.
        DataTable translation = new DataTable("Translation");
        // There are 23 string columns, and the row assignments below index them by name. A new
        // caption needs both a column here and a value set on the row, because DataRow throws
        // ArgumentException for a name that is not a column.
        translation.Columns.AddRange(new DataColumn[] {
                new DataColumn("CashRegister", typeof(string)),
                new DataColumn("Title", typeof(string)),
                new DataColumn("Date", typeof(string)),
                new DataColumn("Time", typeof(string)),
                new DataColumn("ReportNumber", typeof(string)),
                new DataColumn("FromDocument", typeof(string)),
                new DataColumn("ToDocument", typeof(string)),
                new DataColumn("CashIn", typeof(string)),
                new DataColumn("CashOut", typeof(string)),
                new DataColumn("UserSales", typeof(string)),
                new DataColumn("PaymentTypes", typeof(string)),
                new DataColumn("PaymentTypesTotal", typeof(string)),
                new DataColumn("Refunds", typeof(string)),
                new DataColumn("RefundsTotal", typeof(string)),
                new DataColumn("TaxCollected", typeof(string)),
                new DataColumn("TaxableTotal", typeof(string)),
                new DataColumn("Tax", typeof(string)),
                new DataColumn("Total", typeof(string)),
                new DataColumn("TotalBalance", typeof(string)),
                new DataColumn("DiscountsGranted", typeof(string)),
                new DataColumn("CreditPayments", typeof(string)),
                new DataColumn("TaxNumber", typeof(string)),
                new DataColumn("Reconciled", typeof(string))
              });

        // NewRow only gives the row this table's schema. The row joins the table once every
        // caption is set.
        var translationRow = translation.NewRow();
        // The title key is built from the enum name, so each FiscalReports value needs a matching
        // translation entry.
        translationRow["Title"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport." + reportType.ToString());
        translationRow["CashRegister"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashRegister");
        translationRow["Date"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Date");
        translationRow["Time"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Time");
        translationRow["ReportNumber"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.ReportNumber");
        translationRow["FromDocument"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.FromDocument");
        translationRow["ToDocument"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.ToDocument");
        translationRow["CashIn"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashIn");
        translationRow["CashOut"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CashOut");
        translationRow["UserSales"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.UserSales");
        translationRow["PaymentTypes"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes");
        // Dotted translation keys map to flat column names here. For example, "PaymentTypes.Total"
        // fills the PaymentTypesTotal column.
        translationRow["PaymentTypesTotal"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes.Total");
        translationRow["Refunds"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Refunds");
        translationRow["RefundsTotal"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Refunds.Total");
        translationRow["TaxCollected"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TaxCollected");
        translationRow["TaxableTotal"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TaxableTotal");
        translationRow["Tax"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Tax");
        translationRow["Total"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.Total");
        translationRow["TotalBalance"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.TotalBalance");
        translationRow["DiscountsGranted"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.DiscountsGranted");
        translationRow["CreditPayments"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.CreditPayments");
        // A custom tax number label takes priority; only null falls back to the translation, so an
        // empty string prints as empty.
        translationRow["TaxNumber"] = Configuration<Config>.Instance.TaxNumberText ?? TranslationService.GetTranslation("ReceiptPrinter.Receipt.Company.TaxNumber");
        translationRow["Reconciled"] = TranslationService.GetTranslation("ReceiptPrinter.DailyReport.PaymentTypes.Reconciled");

        // After this the Translation table holds exactly one row, which is the only row the
        // template can read captions from.
        translation.Rows.Add(translationRow);

        ds.Tables.Add(translation);

        // A second one-row table carries the values the captions describe. It is kept apart from
        // the string-only Translation table because its columns are typed.
        var dataTable = new DataTable("Data");
        dataTable.Columns.AddRange(new DataColumn[] {
                new DataColumn("Date", typeof(System.DateTime)),
                new DataColumn("IsZReport", typeof(bool)),
              });

        var row = dataTable.NewRow();
        // The business day is taken from the session, not from the current clock time.
        row["Date"] = Session.BusinessDay;
        // This flag depends only on reportType, not on whether zReport was passed. So a Z-type
        // report can still be filled from open tax data when zReport is null.
        row["IsZReport"] = reportType.IsZReport();

        dataTable.Rows.Add(row);

        ds.Tables.Add(dataTable);

        var reportingService = BrinevexContainer.Resolve<IReportingService>();
        // For example, a zReport with Number 42 asks for the taxes stored under 42, while a null
        // zReport asks for the open tax reports. Either way the result feeds the Taxes table.
        var taxReports = zReport != null ? reportingService.GetTaxReportsByZReport(zReport.Number) : reportingService.GetOpenTaxReports();

        var taxTable = new DataTable("Taxes");
        taxTable.Columns.AddRange(new DataColumn[] {
                new DataColumn("TaxName", typeof(string)),
                new DataColumn("TaxRate", typeof(decimal)),
                new DataColumn("Total", typeof(decimal)),
                new DataColumn("IsFixed", typeof(bool)),
              });

        // Uses only the first tax report and throws InvalidOperationException when none are
        // returned.
        foreach (var taxAmount in taxReports.First().TaxAmounts) {
          // Adds one row for each tax amount, so three taxes give three rows. Rate and total keep
          // their decimal type, and the fixed flag is copied unchanged from the tax.
          var taxRow = taxTable.NewRow();
          taxRow["TaxName"] = taxAmount.Tax.Name;
          taxRow["TaxRate"] = taxAmount.Tax.Rate;
          taxRow["Total"] = taxAmount.Value;
          taxRow["IsFixed"] = taxAmount.Tax.IsFixed;
          taxTable.Rows.Add(taxRow);
        }

        // Taxes is the third and last table, so the DataSet is complete before it is registered.
        ds.Tables.Add(taxTable);

        // Registered under the name "ZReport", which is the name the template binds to.
        report.RegisterData(ds, ds.DataSetName);
        // The cash register id always comes from the facade's current register, even when a stored
        // Z report is being printed.
        report.SetParameterValue("CashRegisterId", OrderFacade.Instance.GetCashRegister().Id);
        // Id and Number are null for a report built from open data.
        report.SetParameterValue("Id", zReport?.Id);
        report.SetParameterValue("Number", zReport?.Number);
      }
    }
  }
}
