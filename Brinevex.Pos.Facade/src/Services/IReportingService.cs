/*
 * Declares the reporting queries: chart series of sales by month for a year or by hour over a date
 * range, top products, groups and customers, business day reports, tax and shift reports, Z
 * reports and the next Z report number. Chart queries return ChartItem sequences, and a business
 * day report is requested either by fiscal report type or by Z report number.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    public interface IReportingService
    {
        IEnumerable<ChartItem> GetMonthlySales(int year);

        IEnumerable<ChartItem> GetHourlySales(DateTime start, DateTime end);

        IEnumerable<ChartItem> GetHourlySalesCount(DateTime start, DateTime end);

        /// <summary>
        /// When no limit is passed, five items are requested.
        /// </summary>
        IEnumerable<ChartItem> GetTopSellingProducts(DateTime start, DateTime end, int limit = 5);

        IEnumerable<ChartItem> GetTopSellingGroups(DateTime start, DateTime end);

        IEnumerable<ChartItem> GetTopCustomers(DateTime start, DateTime end);

        string GetConnectionString();

        /// <summary>
        /// Generates business day report.
        /// </summary>
        /// <param name="reportType">Report type.</param>
        BusinessDayReport GetBusinessDayReport(FiscalReports reportType);
        BusinessDayReport GetBusinessDayReport(int zReportNumber);
        IEnumerable<SoldItem> GetSoldItemsReport();
        int GetNextZReportNumber();

        IEnumerable<ShiftReport> GetOpenSalesReports();
        IEnumerable<TaxReport> GetOpenTaxReports();
        /// <summary>
        /// Selects tax reports by Z report number, beside the unfiltered GetOpenTaxReports call.
        /// </summary>
        IEnumerable<TaxReport> GetTaxReportsByZReport(int zReportNumber);
        IEnumerable<ZReport> GetZReports(DateTime from, DateTime to);
        ZReport GetZReport(int number);
        IEnumerable<ShiftReport> GetOpenCreditPaymentsCollections();
    }
}
