/*
 * Reads reporting figures from the local SQLite store: sales charts over a date period, and the
 * counts, totals, payments, taxes and discounts of one business day. Every query is a SQL string
 * built once in static fields from shared pieces. The source part picks the documents of category
 * 2. The sign expression makes StockDirection 1 negative. The range part picks either the open day
 * or a closed day by Z report number. Each public or internal method pairs one query with its
 * parameters and a shared row mapper or extractor, then hands them to the base Repository's Get or
 * GetList.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Storage.Local.Data.RowMappers;
using Brinevex.Storage.Local.Data.RowMappers.Reporting;
using System;
using System.Collections.Generic;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Sales charts and the figures of the business day: the open day is every document after the
    /// last Z report, a closed day the document range of its Z report. Documents that bring stock
    /// back (refunds) count negative.
    /// </summary>
    public class ReportingRepository : Repository
    {
        /// <summary>
        /// Shared FROM/WHERE part that keeps only documents of category 2; every query built on it
        /// appends further conditions starting with AND, so it must end with a space and the WHERE
        /// clause must stay open.
        /// </summary>
        private static readonly string _SALES = " FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 ";

        /// <summary>
        /// Sales are netted per month of D.Date, with refunds (StockDirection 1) subtracted and
        /// documents of StockDirection 0 excluded; the range is half-open (End excluded), and
        /// grouping by month alone is only unambiguous because the caller passes a one-year span.
        /// </summary>
        private static readonly string SELECT_MONTHLY_SALES = "SELECT strftime('%m', D.Date) AS Category, SUM(CASE WHEN DT.StockDirection=1 THEN -D.Total ELSE D.Total END) AS Value"
                                                              + _SALES + "AND DT.StockDirection <> 0 AND D.Date >= :Start AND D.Date < :End GROUP BY strftime('%m', D.Date)";

        /// <summary>
        /// The hour comes from DateCreated, the period from Date.
        /// </summary>
        private static readonly string SELECT_HOURLY_SALES = "SELECT strftime('%H', D.DateCreated) AS Category, SUM(CASE WHEN DT.StockDirection=1 THEN -D.Total ELSE D.Total END) AS Value"
                                                             + _SALES + "AND DT.StockDirection <> 0 AND D.Date BETWEEN :Start AND :End GROUP BY strftime('%H', D.DateCreated)";

        /// <summary>
        /// Counts sales only, refunds left out.
        /// </summary>
        private static readonly string SELECT_HOURLY_SALES_COUNT = "SELECT strftime('%H', D.DateCreated) AS Category, COUNT(*) AS Value"
                                                                   + _SALES + "AND DT.StockDirection = 2 AND D.Date BETWEEN :Start AND :End GROUP BY strftime('%H', D.DateCreated)";

        /// <summary>
        /// Per-item amount after the document discount, negated for StockDirection 1; used by the
        /// product and group rankings so both net refunds the same way.
        /// </summary>
        private static readonly string _ITEM_TOTAL = "SUM(DI.TotalAfterDocumentDiscount * (CASE WHEN DT.StockDirection=1 THEN -1.0 ELSE 1.0 END))";

        /// <summary>
        /// Ranks products by net amount; grouping by P.Id as well as P.Name keeps two products with
        /// the same name apart, and :Limit caps the row count.
        /// </summary>
        private static readonly string SELECT_TOP_PRODUCTS = "SELECT P.Name, " + _ITEM_TOTAL + @" AS Total
                                                              FROM   Product P INNER JOIN DocumentItem DI ON DI.ProductId = P.Id INNER JOIN Document H ON DI.DocumentId = H.Id INNER JOIN DocumentType DT ON DT.Id = H.DocumentTypeId
                                                              WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND H.Date BETWEEN :Start AND :End
                                                              GROUP BY P.Id, P.Name ORDER BY Total DESC LIMIT :Limit";

        /// <summary>
        /// Products without group are summed under a null name.
        /// </summary>
        private static readonly string SELECT_TOP_GROUPS = "SELECT G.Name, " + _ITEM_TOTAL + @" AS Total
                                                            FROM   Product P LEFT JOIN ProductGroup G ON G.Id = P.ProductGroupId INNER JOIN DocumentItem DI ON DI.ProductId = P.Id
                                                                   INNER JOIN Document H ON DI.DocumentId = H.Id INNER JOIN DocumentType DT ON DT.Id = H.DocumentTypeId
                                                            WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND H.Date BETWEEN :Start AND :End
                                                            GROUP BY G.Name ORDER BY Total DESC";

        /// <summary>
        /// Ranks customers by net document total; documents without a matching customer drop out
        /// through the inner join, and the list is always capped at five rows.
        /// </summary>
        private static readonly string SELECT_TOP_CUSTOMERS = @"SELECT C.Name, SUM(CASE WHEN DT.StockDirection = 1 THEN -H.Total ELSE H.Total END) AS Total
                                                                FROM   Document H INNER JOIN DocumentType DT ON DT.Id = H.DocumentTypeId INNER JOIN Customer C ON C.Id = H.CustomerId
                                                                WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND H.Date BETWEEN :Start AND :End
                                                                GROUP BY C.Id, C.Name ORDER BY Total DESC LIMIT 5";

        /// <summary>
        /// Highest document Id closed by any Z report, or 0 when the ZReport table is empty, so
        /// that before the first Z report every document counts as open.
        /// </summary>
        private static readonly string _LAST_Z_DOCUMENT_ID = "(SELECT IFNULL(MAX(ToDocumentId), 0) FROM ZReport)";
        /// <summary>
        /// Open-day range: documents with an Id after the last Z report's closing document;
        /// appended after the WHERE conditions, so it starts with AND.
        /// </summary>
        private static readonly string _OPEN_RANGE = " AND D.Id > " + _LAST_Z_DOCUMENT_ID + " ";
        private static readonly string _Z_REPORT_RANGE = " AND D.Id >= (SELECT FromDocumentId FROM ZReport WHERE Number=:Number) AND D.Id <= (SELECT ToDocumentId FROM ZReport WHERE Number=:Number) ";

        /// <summary>
        /// Counts refunds (StockDirection 1); it has no range of its own, and callers append the
        /// open or Z report range.
        /// </summary>
        private static readonly string _SELECT_REFUND_COUNT = "SELECT COUNT(*)" + _SALES + "AND DT.StockDirection = 1 ";
        /// <summary>
        /// Counts sales (StockDirection 2); like the refund count it needs a range appended.
        /// </summary>
        private static readonly string _SELECT_SALES_COUNT = "SELECT COUNT(*)" + _SALES + "AND DT.StockDirection = 2 ";

        /// <summary>
        /// Number of the first or last sale of the range; null when it has none.
        /// </summary>
        private static readonly string _SELECT_SALE_NUMBER = "SELECT Number FROM Document WHERE Id = (SELECT {0}(D.Id)" + _SALES + "AND DT.StockDirection = 2 {1})";

        /// <summary>
        /// {0} picks MIN or MAX of the document Id and {1} inserts the range; first and last are
        /// decided by Id order, and the Number column of that document is what is returned.
        /// </summary>
        private static readonly string SELECT_FIRST_OPEN_SALE = string.Format(_SELECT_SALE_NUMBER, "MIN", _OPEN_RANGE);
        private static readonly string SELECT_LAST_OPEN_SALE = string.Format(_SELECT_SALE_NUMBER, "MAX", _OPEN_RANGE);
        private static readonly string SELECT_FIRST_SALE_IN_Z_REPORT = string.Format(_SELECT_SALE_NUMBER, "MIN", _Z_REPORT_RANGE);
        private static readonly string SELECT_LAST_SALE_IN_Z_REPORT = string.Format(_SELECT_SALE_NUMBER, "MAX", _Z_REPORT_RANGE);

        /// <summary>
        /// Nets payment amounts per payment user and payment type, reading refund payments as
        /// negative; the range and grouping are appended, and the column order is what
        /// ShiftReportDataExtractor reads.
        /// </summary>
        private static readonly string _SELECT_SHIFT_REPORTS_COLUMNS = @"SELECT U.Id, U.FirstName, U.LastName, PT.Id, PT.Name, SUM(CASE WHEN DT.StockDirection=1 THEN -P.Amount ELSE P.Amount END)
                                                                         FROM   User U INNER JOIN Payment P ON P.UserId = U.Id INNER JOIN Document D ON D.Id = P.DocumentId
                                                                                INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId
                                                                         WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 ";

        /// <summary>
        /// Sales and refunds of one user and payment type come as separate rows, sales first.
        /// </summary>
        private static readonly string _GROUP_BY_SHIFT_REPORTS = " GROUP BY U.Id, U.FirstName, U.LastName, PT.Id, PT.Name, DT.StockDirection ORDER BY U.Id, PT.Name, DT.StockDirection DESC";

        /// <summary>
        /// Open-day payments, chosen by the range of their documents whatever Z report the payment
        /// itself carries.
        /// </summary>
        private static readonly string SELECT_OPEN_SALES_REPORTS = _SELECT_SHIFT_REPORTS_COLUMNS + _OPEN_RANGE + _GROUP_BY_SHIFT_REPORTS;

        /// <summary>
        /// Payments of the report's documents taken in that report keep their type; the others
        /// (paid later) are gathered per user under type 0 without name, after the typed rows.
        /// </summary>
        private static readonly string SELECT_SALES_REPORTS_BY_Z_NUMBER = @"SELECT UserId, FirstName, LastName, PaymentTypeId, PaymentTypeName, SUM(Total) AS Total
                                                                            FROM (SELECT U.Id AS UserId, U.FirstName, U.LastName,
                                                                                         CASE WHEN P.ZReportId = Z.Id THEN PT.Id ELSE 0 END AS PaymentTypeId,
                                                                                         CASE WHEN P.ZReportId = Z.Id THEN PT.Name ELSE NULL END AS PaymentTypeName,
                                                                                         CASE WHEN DT.StockDirection = 1 THEN -P.Amount ELSE P.Amount END AS Total,
                                                                                         CASE WHEN P.ZReportId = Z.Id THEN 1 ELSE 0 END AS IsPaid
                                                                                  FROM   User U INNER JOIN Document D ON D.UserId = U.Id INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                         INNER JOIN Payment P ON P.DocumentId = D.Id INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId
                                                                                         INNER JOIN ZReport Z ON D.Id BETWEEN Z.FromDocumentId AND Z.ToDocumentId
                                                                                  WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND Z.Number = :Number) AS T
                                                                            GROUP BY UserId, FirstName, LastName, PaymentTypeId, PaymentTypeName, IsPaid
                                                                            ORDER BY IsPaid DESC, UserId, PaymentTypeName";

        /// <summary>
        /// Credit payments collected: payments not yet in a Z report, on documents of earlier days.
        /// </summary>
        private static readonly string SELECT_OPEN_CREDIT_PAYMENTS_COLLECTED = _SELECT_SHIFT_REPORTS_COLUMNS + " AND P.ZReportId IS NULL AND D.Id <= " + _LAST_Z_DOCUMENT_ID + _GROUP_BY_SHIFT_REPORTS;

        /// <summary>
        /// Payments booked in this Z report on documents older than its first document, i.e. credit
        /// collected during that day for sales of earlier days; both subqueries use the same
        /// :Number.
        /// </summary>
        private static readonly string SELECT_CREDIT_PAYMENTS_COLLECTED_BY_Z_REPORT_NUMBER = _SELECT_SHIFT_REPORTS_COLUMNS
                                                                            + " AND P.ZReportId = (SELECT Id FROM ZReport WHERE Number=:Number) AND D.Id < (SELECT FromDocumentId FROM ZReport WHERE Number=:Number)"
                                                                            + _GROUP_BY_SHIFT_REPORTS;

        /// <summary>
        /// One row per item and tax; items without tax have null tax columns. Column order is the
        /// read order of <see cref="TaxReportExtractor"/>.
        /// </summary>
        private static readonly string _SELECT_TAX_REPORTS = @"SELECT DI.Id, T.Id, T.Name, T.Rate, T.IsFixed,
                                                                      CASE WHEN DT.StockDirection=1 THEN -DIT.Amount ELSE DIT.Amount END,
                                                                      CASE WHEN DT.StockDirection=1 THEN -DI.TotalAfterDocumentDiscount ELSE DI.TotalAfterDocumentDiscount END
                                                               FROM   Document D INNER JOIN DocumentItem DI ON DI.DocumentId = D.Id INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                      LEFT JOIN DocumentItemTax DIT ON DIT.DocumentItemId = DI.Id LEFT JOIN Tax T ON T.Id = DIT.TaxId
                                                               WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 ";

        /// <summary>
        /// Tax rows for the open day and for one closed day share the same columns and differ only
        /// in the appended range.
        /// </summary>
        private static readonly string SELECT_OPEN_TAX_REPORTS = _SELECT_TAX_REPORTS + _OPEN_RANGE;
        private static readonly string SELECT_TAX_REPORTS_BY_Z_REPORT_NUMBER = _SELECT_TAX_REPORTS + _Z_REPORT_RANGE;

        /// <summary>
        /// Quantities sold in the open day per product name and group name.
        /// </summary>
        private static readonly string SELECT_SOLD_ITEMS = @"SELECT P.Name AS Product, G.Name AS ProductGroup, SUM(CASE WHEN DT.StockDirection=1 THEN -DI.Quantity ELSE DI.Quantity END) AS Quantity
                                                             FROM   Product P INNER JOIN DocumentItem DI ON DI.ProductId = P.Id INNER JOIN Document D ON D.Id = DI.DocumentId
                                                                    INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId LEFT JOIN ProductGroup G ON P.ProductGroupId = G.Id
                                                             WHERE  DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 " + _OPEN_RANGE + @"
                                                             GROUP BY P.Name, G.Name";

        /// <summary>
        /// Discounts on documents and on items: a percentage discount (type 0) is worked back from
        /// the discounted total; 100 % is the whole undiscounted amount.
        /// </summary>
        private static readonly string _SELECT_DISCOUNTS_GRANTED = @"SELECT IFNULL(SUM(T.TotalDiscount), 0) FROM
                                                                     (SELECT CASE WHEN DT.StockDirection=1 THEN -1.0 ELSE 1.0 END *
                                                                             CASE WHEN D.DiscountType = 0 THEN
                                                                                  CASE WHEN D.Discount = 100 THEN (SELECT SUM(DI.Price * DI.Quantity) FROM DocumentItem DI WHERE DI.DocumentId = D.Id)
                                                                                  ELSE (D.Total / ((100.0 - D.Discount) / 100.0)) - D.Total END
                                                                             ELSE D.Discount END AS TotalDiscount
                                                                      FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                      WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 {0} AND D.Discount > 0
                                                                      UNION ALL
                                                                      SELECT CASE WHEN DT.StockDirection=1 THEN -1.0 ELSE 1.0 END *
                                                                             CASE WHEN DI.DiscountType = 0 THEN
                                                                                  CASE WHEN DI.Discount = 100 THEN DI.Price * DI.Quantity
                                                                                  ELSE (DI.Total / ((100.0 - DI.Discount) / 100.0)) - DI.Total END
                                                                             ELSE DI.Discount END AS TotalDiscount
                                                                      FROM DocumentItem DI INNER JOIN Document D ON D.Id = DI.DocumentId INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                      WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 {0} AND DI.Discount > 0) AS T";

        /// <summary>
        /// {0} is placed in both halves of the UNION ALL, so the Z report variant binds :Number
        /// four times through the one parameter; IFNULL turns a day without discounts into 0
        /// instead of NULL.
        /// </summary>
        private static readonly string SELECT_OPEN_DISCOUNTS_GRANTED = string.Format(_SELECT_DISCOUNTS_GRANTED, _OPEN_RANGE);
        private static readonly string SELECT_DISCOUNTS_GRANTED_BY_Z_REPORT_NUMBER = string.Format(_SELECT_DISCOUNTS_GRANTED, _Z_REPORT_RANGE);

        /// <summary>
        /// Mappers and extractors are created once and shared by every call and instance; each
        /// query whose rows it reads must return columns in the order it expects.
        /// </summary>
        private static readonly MonthlyChartItemRowMapper monthlyChartItemRowMapper = new MonthlyChartItemRowMapper();
        private static readonly ChartItemRowMapper chartItemRowMapper = new ChartItemRowMapper();
        private static readonly ProductGroupsChartItemRowMapper productGroupChartItemRowMapper = new ProductGroupsChartItemRowMapper();
        private static readonly ShiftReportDataExtractor shiftReportExtractor = new ShiftReportDataExtractor();
        private static readonly TaxReportExtractor taxReportExtractor = new TaxReportExtractor();
        private static readonly SoldItemRowMapper soldItemRowMapper = new SoldItemRowMapper();

        /// <summary>
        /// Builds the :Start and :End parameters used by the period queries; the names must match
        /// the placeholders in the SQL.
        /// </summary>
        private static SQLiteQueryParameter[] Period(DateTime start, DateTime end)
        {
            return new[] { new SQLiteQueryParameter("Start", start), new SQLiteQueryParameter("End", end) };
        }

        /// <summary>
        /// Single :Number parameter; one binding serves every :Number occurrence in a query.
        /// </summary>
        private static SQLiteQueryParameter[] ZReportNumber(int zReportNumber)
        {
            return SQLiteQueryParameter.Single("Number", zReportNumber);
        }

        /// <summary>
        /// Period runs from the first day of the year up to, but not including, the first day of
        /// the next year; for year Y that is Y-01-01 through the last moment before (Y+1)-01-01,
        /// matching the half-open test in the query.
        /// </summary>
        public IEnumerable<ChartItem> GetMonthlySales(int year)
        {
            return GetList(SELECT_MONTHLY_SALES, Period(new DateTime(year, 1, 1), new DateTime(year + 1, 1, 1)), monthlyChartItemRowMapper);
        }

        /// <summary>
        /// Both ends are inclusive because the query uses BETWEEN on D.Date, unlike the monthly
        /// chart's excluded end.
        /// </summary>
        public IEnumerable<ChartItem> GetHourlySales(DateTime start, DateTime end)
        {
            return GetList(SELECT_HOURLY_SALES, Period(start, end), chartItemRowMapper);
        }

        /// <summary>
        /// Same period and hour buckets as GetHourlySales, but each value is the number of sale
        /// documents rather than an amount.
        /// </summary>
        public IEnumerable<ChartItem> GetHourlySalesCount(DateTime start, DateTime end)
        {
            return GetList(SELECT_HOURLY_SALES_COUNT, Period(start, end), chartItemRowMapper);
        }

        /// <summary>
        /// Builds its parameter array inline because it needs :Limit in addition to the period.
        /// </summary>
        public IEnumerable<ChartItem> GetTopSellingProducts(DateTime start, DateTime end, int limit)
        {
            return GetList(SELECT_TOP_PRODUCTS, new[] { new SQLiteQueryParameter("Start", start), new SQLiteQueryParameter("End", end), new SQLiteQueryParameter("Limit", limit) }, chartItemRowMapper);
        }

        /// <summary>
        /// Uses the product-groups mapper, since this query can return one row whose group name is
        /// null.
        /// </summary>
        public IEnumerable<ChartItem> GetTopSellingGroups(DateTime start, DateTime end)
        {
            return GetList(SELECT_TOP_GROUPS, Period(start, end), productGroupChartItemRowMapper);
        }

        public IEnumerable<ChartItem> GetTopCustomers(DateTime start, DateTime end)
        {
            return GetList(SELECT_TOP_CUSTOMERS, Period(start, end), chartItemRowMapper);
        }

        /// <summary>
        /// Refund count of the open day; no parameters are needed because the open range is fixed
        /// SQL.
        /// </summary>
        internal int GetOpenRefundsCount()
        {
            return Get<int>(_SELECT_REFUND_COUNT + _OPEN_RANGE);
        }

        internal int GetRefundsCountForZReport(int zReportNumber)
        {
            return Get<int>(_SELECT_REFUND_COUNT + _Z_REPORT_RANGE, ZReportNumber(zReportNumber));
        }

        internal int GetOpenSalesCount()
        {
            return Get<int>(_SELECT_SALES_COUNT + _OPEN_RANGE);
        }

        internal int GetSalesCountForZReport(int zReportNumber)
        {
            return Get<int>(_SELECT_SALES_COUNT + _Z_REPORT_RANGE, ZReportNumber(zReportNumber));
        }

        /// <summary>
        /// Returns the Number of the open day's lowest-Id sale; the query yields no value when the
        /// open day has no sale.
        /// </summary>
        internal string GetMinOpenDocumentNumber()
        {
            return Get<string>(SELECT_FIRST_OPEN_SALE);
        }

        internal string GetMaxOpenDocumentNumber()
        {
            return Get<string>(SELECT_LAST_OPEN_SALE);
        }

        /// <summary>
        /// Same lookup bounded by the Z report's document span; an unknown Z number gives no value,
        /// as an empty day does.
        /// </summary>
        internal string GetMinDocumentNumberForZReport(int zReportNumber)
        {
            return Get<string>(SELECT_FIRST_SALE_IN_Z_REPORT, ZReportNumber(zReportNumber));
        }

        internal string GetMaxDocumentNumberForZReport(int zReportNumber)
        {
            return Get<string>(SELECT_LAST_SALE_IN_Z_REPORT, ZReportNumber(zReportNumber));
        }

        /// <summary>
        /// Rows come back grouped per user, payment type and stock direction, so one user and type
        /// can yield a sales row and a separate refund row.
        /// </summary>
        internal IEnumerable<ShiftReport> GetOpenSalesReport()
        {
            return GetList(SELECT_OPEN_SALES_REPORTS, shiftReportExtractor);
        }

        /// <summary>
        /// Uses the same extractor as the open report, but typed payments come first and the
        /// per-user rows for later-paid payments (type 0, no name) follow.
        /// </summary>
        internal IEnumerable<ShiftReport> GetSalesReportForZReport(int zReportNumber)
        {
            return GetList(SELECT_SALES_REPORTS_BY_Z_NUMBER, ZReportNumber(zReportNumber), shiftReportExtractor);
        }

        /// <summary>
        /// Credit collected today: payments not yet assigned to any Z report whose documents were
        /// already closed by an earlier Z report.
        /// </summary>
        internal IEnumerable<ShiftReport> GetOpenCollectedCreditPayments()
        {
            return GetList(SELECT_OPEN_CREDIT_PAYMENTS_COLLECTED, shiftReportExtractor);
        }

        internal IEnumerable<ShiftReport> GetCollectedCreditPayments(int zReportNumber)
        {
            return GetList(SELECT_CREDIT_PAYMENTS_COLLECTED_BY_Z_REPORT_NUMBER, ZReportNumber(zReportNumber), shiftReportExtractor);
        }

        /// <summary>
        /// Yields one row per item and tax, so an item with two taxes appears twice with its full
        /// amount repeated; combining these rows is left to TaxReportExtractor.
        /// </summary>
        internal IEnumerable<TaxReport> GetOpenTaxReports()
        {
            return GetList(SELECT_OPEN_TAX_REPORTS, taxReportExtractor);
        }

        internal IEnumerable<TaxReport> GetTaxReportsForZReport(int zReportNumber)
        {
            return GetList(SELECT_TAX_REPORTS_BY_Z_REPORT_NUMBER, ZReportNumber(zReportNumber), taxReportExtractor);
        }

        /// <summary>
        /// Quantities are grouped by product name and group name, so distinct products that share a
        /// name and group are added together; refunds subtract from the quantity.
        /// </summary>
        internal IEnumerable<SoldItem> GetSoldItemsReport()
        {
            return GetList(SELECT_SOLD_ITEMS, soldItemRowMapper);
        }

        /// <summary>
        /// The sum is read as object and passed through Convert.ToDecimal so that whatever numeric
        /// type the SQLite driver returns becomes a decimal. With a 20 % document discount and a
        /// stored total of 80, the query adds 80 / 0.8 - 80 = 20.
        /// </summary>
        internal decimal GetOpenDiscountsGranted()
        {
            return Convert.ToDecimal(Get<object>(SELECT_OPEN_DISCOUNTS_GRANTED));
        }

        /// <summary>
        /// Same discount sum limited to the Z report's document span; a fixed (non-zero type)
        /// discount is added as stored, and refunds subtract.
        /// </summary>
        internal decimal GetDiscountsGrantedForZReport(int zReportNumber)
        {
            return Convert.ToDecimal(Get<object>(SELECT_DISCOUNTS_GRANTED_BY_Z_REPORT_NUMBER, ZReportNumber(zReportNumber)));
        }
    }
}
