/*
 * Serves sales charts and business-day reports by passing calls to three repositories it creates
 * itself. Chart methods forward a year or a date range unchanged. Report methods are scoped to
 * CashRegisterService.Current, which is read again on every use. A business-day report is built
 * either from the repository's open-period queries or from one stored Z report chosen by number,
 * and both forms fill the same BusinessDayReport fields.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using Brinevex.Networking.Data;
using Brinevex.Data;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Represents reporting service that uses Networking data source.
    /// </summary>
    /// <seealso cref="Brinevex.Pos.Facade.Services.IReportingService" />
    public class ReportingService : CashRegisterAwareService, IReportingService
    {
        /// <summary>
        /// Each service instance owns its repositories, which are created with the object and never
        /// replaced.
        /// </summary>
        private readonly ReportingRepository reportingRepo = new ReportingRepository();
        private readonly ZReportRepository zReportRepo = new ZReportRepository();
        private readonly StartingCashRepository startingCashRepository = new StartingCashRepository();

        public IEnumerable<ChartItem> GetMonthlySales(int year)
        {
            return reportingRepo.GetMonthlySales(year);
        }

        public IEnumerable<ChartItem> GetTopSellingProducts(DateTime start, DateTime end, int limit = 5)
        {
            return reportingRepo.GetTopSellingProducts(start, end, limit);
        }

        public IEnumerable<ChartItem> GetHourlySales(DateTime start, DateTime end)
        {
            return reportingRepo.GetHourlySales(start, end);
        }

        public IEnumerable<ChartItem> GetHourlySalesCount(DateTime start, DateTime end)
        {
            return reportingRepo.GetHourlySalesCount(start, end);
        }

        public IEnumerable<ChartItem> GetTopSellingGroups(DateTime start, DateTime end)
        {
            return reportingRepo.GetTopSellingGroups(start, end);
        }

        public IEnumerable<ChartItem> GetTopCustomers(DateTime start, DateTime end)
        {
            return reportingRepo.GetTopCustomers(start, end);
        }

        /// <summary>
        /// Returns the static connection string that Connector uses, the same one behind the
        /// repositories here.
        /// </summary>
        public string GetConnectionString()
        {
            return Connector.ConnectionString;
        }

        /// <summary>
        /// Builds the report for the current cash register from the open-period queries, dated with
        /// the session's business day. Only a Z report type gets a ReportNumber, computed as the
        /// last stored number plus 1, for example 17 after Z report 16. For other types
        /// ReportNumber keeps its default.
        /// </summary>
        public BusinessDayReport GetBusinessDayReport(FiscalReports reportType)
        {
            var report = new BusinessDayReport()
            {
                ReportDate = Session.BusinessDay,
                CashRegister = this.CashRegisterService.Current
            };

            // Document range and counts come from separate queries, so each field reflects the
            // data at the moment its own query runs.
            report.FromDocumentNumber = reportingRepo.GetMinOpenDocumentNumber(this.CashRegisterService.Current.Id);
            report.ToDocumentNumber = reportingRepo.GetMaxOpenDocumentNumber(this.CashRegisterService.Current.Id);
            report.SalesCount = reportingRepo.GetOpenSalesCount(this.CashRegisterService.Current.Id);
            report.RefundsCount = reportingRepo.GetOpenRefundsCount(this.CashRegisterService.Current.Id);

            // Sales, credit collections and tax reports go through this class's public methods,
            // which apply the same current-register scope.
            report.Sales = GetOpenSalesReports();

            report.CreditPaymentsCollected = GetOpenCreditPaymentsCollections();

            report.DiscountsGranted = reportingRepo.GetOpenDiscountsGranted(this.CashRegisterService.Current.Id);

            if (reportType.IsZReport())
            {
                report.ReportNumber = zReportRepo.GetLastZReportNumber(this.CashRegisterService.Current.Id) + 1;
            }

            report.TaxReports = GetOpenTaxReports();

            // Starting cash records for the open period come from a separate repository.
            report.StartingCashRecords = startingCashRepository.GetOpenStartingCashRecords(this.CashRegisterService.Current.Id);

            return report;
        }

        /// <summary>
        /// Rebuilds a closed report for the given Z report number. ReportDate is the date part of
        /// the stored Z report's creation time instead of the session business day, and every
        /// section query is limited to this register and number.
        /// </summary>
        public BusinessDayReport GetBusinessDayReport(int zReportNumber)
        {
            // The lookup uses both register and number, so the same number on another cash
            // register refers to a different report.
            ZReport zReport = zReportRepo.GetZReport(this.CashRegisterService.Current.Id, zReportNumber);

            return new BusinessDayReport()
            {
                ReportDate = zReport.DateCreated.Date,
                ReportNumber = zReportNumber,
                CashRegister = this.CashRegisterService.Current,

                FromDocumentNumber = reportingRepo.GetMinDocumentNumberForZReport(this.CashRegisterService.Current.Id, zReportNumber),
                ToDocumentNumber = reportingRepo.GetMaxDocumentNumberForZReport(this.CashRegisterService.Current.Id, zReportNumber),
                SalesCount = reportingRepo.GetSalesCountForZReport(this.CashRegisterService.Current.Id, zReportNumber),
                RefundsCount = reportingRepo.GetRefundsCountForZReport(this.CashRegisterService.Current.Id, zReportNumber),

                Sales = reportingRepo.GetSalesReportForZReport(this.CashRegisterService.Current.Id, zReportNumber),

                CreditPaymentsCollected = reportingRepo.GetCollectedCreditPayments(this.CashRegisterService.Current.Id, zReportNumber),

                DiscountsGranted = reportingRepo.GetDiscountsGrantedForZReport(this.CashRegisterService.Current.Id, zReportNumber),

                TaxReports = GetTaxReportsByZReport(zReportNumber),

                StartingCashRecords = startingCashRepository.GetStartingCashRecordsForZReport(this.CashRegisterService.Current.Id, zReportNumber)
            };
        }

        public IEnumerable<TaxReport> GetOpenTaxReports()
        {
            return reportingRepo.GetOpenTaxReports(this.CashRegisterService.Current.Id);
        }

        public IEnumerable<TaxReport> GetTaxReportsByZReport(int zReportNumber)
        {
            return reportingRepo.GetTaxReportsForZReport(this.CashRegisterService.Current.Id, zReportNumber);
        }

        public IEnumerable<SoldItem> GetSoldItemsReport()
        {
            return reportingRepo.GetSoldItemsReport(this.CashRegisterService.Current.Id);
        }

        /// <summary>
        /// Produces the same value that the Z report branch of GetBusinessDayReport assigns, one
        /// more than the last stored number.
        /// </summary>
        public int GetNextZReportNumber()
        {
            return zReportRepo.GetLastZReportNumber(this.CashRegisterService.Current.Id) + 1;
        }

        public IEnumerable<ZReport> GetZReports(DateTime from, DateTime to)
        {
            return zReportRepo.GetZReports(this.CashRegisterService.Current.Id, from, to);
        }

        /// <summary>
        /// Unlike the report methods, this query is not limited to the current cash register and
        /// takes only the customer id.
        /// </summary>
        public decimal GetOutstandingBalance(object customerId)
        {
            return reportingRepo.GetOutstandingBalance(customerId);
        }

        public ZReport GetZReport(int number)
        {
            return zReportRepo.GetZReport(this.CashRegisterService.Current.Id, number);
        }

        public IEnumerable<ShiftReport> GetOpenSalesReports()
        {
            return reportingRepo.GetOpenSalesReport(this.CashRegisterService.Current.Id);
        }

        public IEnumerable<ShiftReport> GetOpenCreditPaymentsCollections()
        {
            return reportingRepo.GetOpenCollectedCreditPayments(this.CashRegisterService.Current.Id);
        }
    }
}
