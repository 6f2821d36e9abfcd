/*
 * Serves sales and fiscal report data by passing requests on to ReportingRepository,
 * ZReportRepository and StartingCashRepository. Both constructors create these through
 * LocalService's InitializeRepository, one of them for a given data file. Chart queries forward
 * their date ranges unchanged. GetBusinessDayReport builds a BusinessDayReport either from the
 * repositories' open queries for the session's business day or from the figures tied to an
 * existing Z report number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Core.Exceptions;

namespace Brinevex.Storage.Local.Services
{
    public class ReportingService : LocalService, IReportingService
    {
        /// <summary>
        /// Set by InitializeRepositories in both constructors; the reporting methods depend on
        /// these three fields being non-null.
        /// </summary>
        private ReportingRepository reportingRepo;
        private ZReportRepository zReportRepo;
        private StartingCashRepository startingCashRepository;

        public ReportingService () 
            : base()
        {
            InitializeRepositories ();
        }

        public ReportingService (string dataFile)
             : base(dataFile)
        {
            InitializeRepositories ();
        }

        private void InitializeRepositories()
        {
            this.reportingRepo = base.InitializeRepository<ReportingRepository>();
            this.zReportRepo = base.InitializeRepository<ZReportRepository>();
            this.startingCashRepository = base.InitializeRepository<StartingCashRepository>();
        }

        public IEnumerable<ChartItem> GetMonthlySales(int year)
        {
            return reportingRepo.GetMonthlySales(year);
        }

        /// <summary>
        /// limit defaults to 5 and is passed on to the repository together with the range.
        /// </summary>
        public IEnumerable<ChartItem> GetTopSellingProducts(DateTime start, DateTime end, int limit=5)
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

        public string GetConnectionString()
        {
            // Returns the static Connector.ConnectionString, which is shared by all instances.
            return Connector.ConnectionString;
        }

        /// <summary>
        /// Builds the report from the repositories' open queries and dates it with
        /// Session.BusinessDay. The document range, counts, per-payment-type sales, collected
        /// credit payments, discounts, taxes and starting cash are filled in for every report type.
        /// </summary>
        public BusinessDayReport GetBusinessDayReport(FiscalReports reportType)
        {
            var report = new BusinessDayReport()
            {
                ReportDate = Session.BusinessDay
            };

            // Sales documents count
            report.FromDocumentNumber = reportingRepo.GetMinOpenDocumentNumber();
            report.ToDocumentNumber = reportingRepo.GetMaxOpenDocumentNumber();

            report.SalesCount = reportingRepo.GetOpenSalesCount();
            report.RefundsCount = reportingRepo.GetOpenRefundsCount();

            // Sales/Refunds/Cash out per payment type
            report.Sales = GetOpenSalesReports();

            // Collected credit payments
            report.CreditPaymentsCollected = GetOpenCreditPaymentsCollections();

            // Discounts
            report.DiscountsGranted = reportingRepo.GetOpenDiscountsGranted();

            // Only a Z report gets a number, set to the last stored Z report number plus one, so
            // 17 becomes 18. For any other report type, ReportNumber keeps the BusinessDayReport
            // default.
            if (reportType.IsZReport())
            {
                report.ReportNumber = zReportRepo.GetLastZReportNumber() + 1;
            }

            // Taxes
            report.TaxReports = GetOpenTaxReports();

            // Starting cash
            report.StartingCashRecords = startingCashRepository.GetOpenStartingCashRecords();

            return report;
        }

        public BusinessDayReport GetBusinessDayReport(int zReportNumber)
        {
            // The stored Z report supplies only the date, cut to its date part; every other figure
            // is fetched from the repositories by zReportNumber.
            var zReport = zReportRepo.GetZReport(zReportNumber);

            return new BusinessDayReport
            {
                ReportDate = zReport.DateCreated.Date,
                ReportNumber = zReportNumber,
                FromDocumentNumber = reportingRepo.GetMinDocumentNumberForZReport(zReportNumber),
                ToDocumentNumber = reportingRepo.GetMaxDocumentNumberForZReport(zReportNumber),
                SalesCount = reportingRepo.GetSalesCountForZReport(zReportNumber),
                RefundsCount = reportingRepo.GetRefundsCountForZReport(zReportNumber),
                CreditPaymentsCollected = reportingRepo.GetCollectedCreditPayments(zReportNumber),
                Sales = reportingRepo.GetSalesReportForZReport(zReportNumber),
                DiscountsGranted = reportingRepo.GetDiscountsGrantedForZReport(zReportNumber),
                TaxReports = GetTaxReportsByZReport(zReportNumber),
                StartingCashRecords = startingCashRepository.GetStartingCashRecordsForZReport(zReportNumber)
            };
        }

        /// <summary>
        /// GetBusinessDayReport also calls this to fill TaxReports for the open business day.
        /// </summary>
        public IEnumerable<TaxReport> GetOpenTaxReports()
        {
            return reportingRepo.GetOpenTaxReports();
        }

        /// <summary>
        /// Fills CreditPaymentsCollected in GetBusinessDayReport.
        /// </summary>
        public IEnumerable<ShiftReport> GetOpenCreditPaymentsCollections()
        {
            return reportingRepo.GetOpenCollectedCreditPayments();
        }

        /// <summary>
        /// Fills Sales in GetBusinessDayReport.
        /// </summary>
        public IEnumerable<ShiftReport> GetOpenSalesReports()
        {
            return reportingRepo.GetOpenSalesReport();
        }

        /// <summary>
        /// Fills TaxReports when a report is rebuilt from a Z report number.
        /// </summary>
        public IEnumerable<TaxReport> GetTaxReportsByZReport(int zReportNumber)
        {
            return reportingRepo.GetTaxReportsForZReport(zReportNumber);
        }

        public IEnumerable<SoldItem> GetSoldItemsReport()
        {
            return reportingRepo.GetSoldItemsReport();
        }

        /// <summary>
        /// Uses the same calculation as the Z report branch of GetBusinessDayReport: the last
        /// stored number plus one.
        /// </summary>
        public int GetNextZReportNumber()
        {
            return zReportRepo.GetLastZReportNumber() + 1;
        }

        /// <summary>
        /// Passes the from/to range straight to ZReportRepository, which decides whether the bounds
        /// are inclusive.
        /// </summary>
        public IEnumerable<ZReport> GetZReports(DateTime from, DateTime to)
        {
            return zReportRepo.GetZReports(from, to);
        }

        public ZReport GetZReport(int number)
        {
            return zReportRepo.GetZReport(number);
        }
    }
}
