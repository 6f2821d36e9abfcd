using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Networking.Data.RowMappers.Reporting;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Brinevex.Networking.Data
{
    /// <summary>
    /// Holds no instance state. Every query string and mapper is static, so separate instances of
    /// the repository differ only in what the Repository base class holds. Static readonly fields
    /// are initialized in textual order. A composed query must therefore be declared below every
    /// part it concatenates. Otherwise that part is still null at that moment, and the
    /// concatenation silently treats it as empty.
    /// </summary>
    public class ReportingRepository : Repository
    {
        #region Queries

        /// <summary>
        /// Nets document totals per calendar month: StockDirection 1 is subtracted and any other
        /// non-zero direction is added. Only document category 2 is counted. The grouping uses the
        /// month number alone, so documents from different years in the range would merge. The
        /// caller keeps the range inside one year.
        /// </summary>
        private static readonly string SELECT_MONTHLY_SALES = @"SELECT DATEPART(MONTH, D.Date) AS Category, SUM(CASE WHEN DT.StockDirection=1 THEN -D.Total ELSE D.Total END) AS Value 
                                                                FROM Document AS D INNER JOIN DocumentType DT ON D.DocumentTypeId=DT.Id 
                                                                WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND D.Date BETWEEN @Start AND @End GROUP BY DATEPART(MONTH, D.Date)";

        /// <summary>
        /// Buckets by the hour of DateCreated but filters on Date, so the two columns play
        /// different roles. Only hours that have at least one matching document produce a row.
        /// </summary>
        private static readonly string SELECT_HOURLY_SALES = @"SELECT DATEPART(HOUR, D.DateCreated) AS Category, SUM(CASE WHEN DT.StockDirection=1 THEN -D.Total ELSE D.Total END) AS Value FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND D.Date BETWEEN @Start AND @End GROUP BY DATEPART(HOUR, D.DateCreated)";

        /// <summary>
        /// Counts only StockDirection 2 documents, so StockDirection 1 documents are left out
        /// rather than subtracted. The result has the same Category/Value shape as the hourly sums,
        /// which lets it share their row mapper.
        /// </summary>
        private static readonly string SELECT_HOURLY_SALES_COUNT = @"SELECT DATEPART(HOUR, D.DateCreated) AS Category, COUNT(*) AS Value FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 AND D.Date BETWEEN @Start AND @End GROUP BY DATEPART(HOUR, D.DateCreated)";

        private static readonly string SELECT_TOP_PRODUCTS = @" SELECT  TOP (@Limit) P.Name, 
                                                                        SUM(D.TotalAfterDocumentDiscount * (CASE WHEN DT.StockDirection=1 THEN -1.0000 ELSE 1.0000 END)) AS Total 
                                                                FROM    Product P INNER JOIN 
                                                                        DocumentItem D ON D.ProductId = P.Id INNER JOIN 
                                                                        Document H ON D.DocumentId = H.Id INNER JOIN 
                                                                        DocumentType DT ON DT.Id = H.DocumentTypeId 
                                                                WHERE   DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND H.Date BETWEEN @Start AND @End
                                                                GROUP   BY P.Id, P.Name 
                                                                ORDER   BY SUM(D.TotalAfterDocumentDiscount * (CASE WHEN DT.StockDirection=1 THEN -1.0000 ELSE 1.0000 END)) DESC";

        /// <summary>
        /// Returns every group, with no TOP. The LEFT JOIN puts products without a group under a
        /// NULL name. Grouping by G.Name alone merges groups that share a name. Because of the
        /// inner join to DocumentItemPriceView, only items with a matching row in that view are
        /// summed.
        /// </summary>
        private static readonly string SELECT_TOP_GROUPS = @"   SELECT  G.Name, 
                                                                        SUM(D.TotalAfterDocumentDiscount * (CASE WHEN DT.StockDirection=1 THEN -1.0000 ELSE 1.0000 END)) AS Total 
                                                                FROM    Product P LEFT JOIN 
                                                                        ProductGroup G ON G.Id = P.ProductGroupId INNER JOIN
                                                                        DocumentItem D ON D.ProductId = P.Id INNER JOIN 
                                                                        DocumentItemPriceView AS [IP] ON IP.DocumentItemId = D.Id INNER JOIN
                                                                        Document H ON D.DocumentId = H.Id INNER JOIN 
                                                                        DocumentType DT ON DT.Id = H.DocumentTypeId 
                                                                WHERE   DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND H.Date BETWEEN @Start AND @End
                                                                GROUP   BY G.Name
                                                                ORDER   BY SUM(D.TotalAfterDocumentDiscount * (CASE WHEN DT.StockDirection=1 THEN -1.0000 ELSE 1.0000 END)) DESC";

        /// <summary>
        /// The limit of five customers is fixed in the SQL. The inner join to Customer drops
        /// documents that have no CustomerId. The sum column has no alias, so it comes back
        /// unnamed.
        /// </summary>
        private static readonly string SELECT_TOP_CUSTOMERS = @"SELECT  TOP 5 
                                                                        C.Name,
                                                                        SUM(CASE WHEN DT.StockDirection = 1 THEN -H.Total ELSE H.Total END)
                                                                FROM    Document H
                                                                        INNER JOIN DocumentType DT ON DT.Id = H.DocumentTypeId
                                                                        INNER JOIN Customer C ON C.Id = H.CustomerId
                                                                WHERE   DT.DocumentCategoryId = 2
                                                                        AND DT.StockDirection <> 0
                                                                        AND H.Date BETWEEN @Start AND @End
                                                                GROUP   BY C.Id, C.Name
                                                                ORDER   BY SUM(CASE WHEN DT.StockDirection = 1 THEN -H.Total ELSE H.Total END) DESC";

        /// <summary>
        /// One instance of each mapper and extractor is shared by every call on every repository
        /// instance.
        /// </summary>
        private static readonly MonthlyChartItemRowMapper monthlyChartItemRowMapper = new MonthlyChartItemRowMapper();
        private static readonly ChartItemRowMapper chartItemRowMapper = new ChartItemRowMapper();
        private static readonly ProductGroupsChartItemRowMapper productGroupChartItemRowMapper = new ProductGroupsChartItemRowMapper();
        private static readonly ShiftReportDataExtractor shiftReportExtractor = new ShiftReportDataExtractor();
        private static readonly TaxReportExtractor taxReportExtractor = new TaxReportExtractor();
        private static readonly SoldItemRowMapper soldItemRowMapper = new SoldItemRowMapper();

        /// <summary>
        /// The range runs from January 1 to December 31 of the given year. Each is built with the
        /// DateTime(year, month, day) constructor, so the time of day is midnight. An invalid year
        /// makes that constructor throw before any query runs.
        /// </summary>
        public IEnumerable<ChartItem> GetMonthlySales(int year)
        {
            return GetList<ChartItem>(SELECT_MONTHLY_SALES, new[] {
                new QueryParameter("Start", new DateTime(year, 1, 1)),
                new QueryParameter("End", new DateTime(year, 12, 31)) },
                monthlyChartItemRowMapper);
        }

        /// <summary>
        /// Passes the caller's start and end unchanged. BETWEEN includes both bounds.
        /// </summary>
        public IEnumerable<ChartItem> GetHourlySales(DateTime start, DateTime end)
        {
            return GetList<ChartItem>(SELECT_HOURLY_SALES, new[] {
                new QueryParameter("Start", start),
                new QueryParameter("End", end) },
                chartItemRowMapper);
        }

        /// <summary>
        /// Uses the same mapper as the hourly sums, so each row carries an hour in Category and a
        /// document count in Value.
        /// </summary>
        public IEnumerable<ChartItem> GetHourlySalesCount(DateTime start, DateTime end)
        {
            return GetList<ChartItem>(SELECT_HOURLY_SALES_COUNT, new[] {
                new QueryParameter("Start", start),
                new QueryParameter("End", end) },
                chartItemRowMapper);
        }

        /// <summary>
        /// The limit is sent as a query parameter, so the row count is decided per call and never
        /// spliced into the SQL text.
        /// </summary>
        public IEnumerable<ChartItem> GetTopSellingProducts(DateTime start, DateTime end, int limit)
        {
            return GetList<ChartItem>(SELECT_TOP_PRODUCTS, new[] {
                new QueryParameter("Start", start),
                new QueryParameter("End", end),
                new QueryParameter("Limit", limit) },
                chartItemRowMapper);
        }

        /// <summary>
        /// Uses its own group mapper rather than the general chart mapper, so it can read the group
        /// query's columns, including a NULL group name.
        /// </summary>
        public IEnumerable<ChartItem> GetTopSellingGroups(DateTime start, DateTime end)
        {
            return GetList<ChartItem>(SELECT_TOP_GROUPS, new[] {
                new QueryParameter("Start", start),
                new QueryParameter("End", end) },
                productGroupChartItemRowMapper);
        }

        /// <summary>
        /// Always yields at most five rows, whatever the range.
        /// </summary>
        public IEnumerable<ChartItem> GetTopCustomers(DateTime start, DateTime end)
        {
            return GetList<ChartItem>(SELECT_TOP_CUSTOMERS, new[] {
                new QueryParameter("Start", start),
                new QueryParameter("End", end) },
                chartItemRowMapper);
        }

        #endregion

        #region ShiftReport

        private static readonly string _FROM_AND_TO_VARIABLES_DECLARATION_FROM_ZREPORT = " DECLARE @From INT, @To INT; SELECT @From = FromDocumentId, @To = ToDocumentId FROM ZReport WHERE CashRegisterId=@CashRegisterId AND Number=@Number; ";

        private static readonly string _FROM_VARIABLE_DECLARATION_FROM_ZREPORT = "DECLARE @From INT; SELECT @From = COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId; ";

        private static readonly string _ID_VARIABLE_DECLARATION_FROM_ZREPORT = "DECLARE @Id INT; SELECT @Id = Id FROM ZReport WHERE CashRegisterId=@CashRegisterId AND Number=@Number; ";

        /// <summary>
        /// Serves the collected-credit query, which needs both the report's Id, to match payments,
        /// and its FromDocumentId, to pick earlier documents.
        /// </summary>
        private static readonly string _ID_AND_FROM_VARIABLE_DECLARATION_FROM_ZREPORT = "DECLARE @Id INT, @From INT; SELECT @Id = Id, @From = FromDocumentId FROM ZReport WHERE CashRegisterId=@CashRegisterId AND Number=@Number; ";

        private static readonly string _Z_REPORT_DOCUMENT_RANGE = " AND D.CashRegisterId=@CashRegisterId AND D.Id >= @From AND D.Id <= @To ";

        private static readonly string _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART = " AND D.CashRegisterId=@CashRegisterId AND D.Id > @From ";

        #region Refunds

        /// <summary>
        /// Ends inside an open WHERE clause with a trailing space, ready for a register/range
        /// suffix to be appended.
        /// </summary>
        private static readonly string _SELECT_REFUND_COUNT = @"SELECT COUNT(*) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 1 ";

        /// <summary>
        /// Open scope: documents of StockDirection 1 after the register's last Z report.
        /// </summary>
        private static readonly string SELECT_OPEN_REFUND_COUNT = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + _SELECT_REFUND_COUNT + _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART;

        /// <summary>
        /// Closed scope: documents of StockDirection 1 inside the numbered Z report's inclusive Id
        /// range.
        /// </summary>
        private static readonly string SELECT_REFUND_COUNT_BY_Z_REPORT = _FROM_AND_TO_VARIABLES_DECLARATION_FROM_ZREPORT + _SELECT_REFUND_COUNT + _Z_REPORT_DOCUMENT_RANGE;

        internal int GetOpenRefundsCount(object cashRegisterId)
        {
            return Get<int>(SELECT_OPEN_REFUND_COUNT, QueryParameter.Single("CashRegisterId", cashRegisterId));
        }

        internal int GetRefundsCountForZReport(object cashRegisterId, int zReportNumber)
        {
            return Get<int>(SELECT_REFUND_COUNT_BY_Z_REPORT, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) });
        }

        #endregion

        #region Sales

        /// <summary>
        /// Same shape as the refund count, but it selects StockDirection 2.
        /// </summary>
        private static readonly string _SELECT_SALES_COUNT = @"SELECT COUNT(*) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 ";

        /// <summary>
        /// Writes the open-scope suffix inline. The text is identical in effect to
        /// _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART.
        /// </summary>
        private static readonly string SELECT_OPEN_SALES_COUNT = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + _SELECT_SALES_COUNT + @" AND D.CashRegisterId=@CashRegisterId AND D.Id > @From";

        private static readonly string SELECT_SALES_COUNT_BY_Z_REPORT = _FROM_AND_TO_VARIABLES_DECLARATION_FROM_ZREPORT + _SELECT_SALES_COUNT + _Z_REPORT_DOCUMENT_RANGE;

        /// <summary>
        /// Counts documents created after the register's last Z report.
        /// </summary>
        internal int GetOpenSalesCount(object cashRegisterId)
        {
            return Get<int>(SELECT_OPEN_SALES_COUNT, QueryParameter.Single("CashRegisterId", cashRegisterId));
        }

        internal int GetSalesCountForZReport(object cashRegisterId, int zReportNumber)
        {
            return Get<int>(SELECT_SALES_COUNT_BY_Z_REPORT, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) });
        }

        /// <summary>
        /// Reads a query declared further down. That works because methods run only after all
        /// static fields have been initialized. The query returns the document Number of the
        /// highest matching Id, not the highest Number value.
        /// </summary>
        internal string GetMaxOpenDocumentNumber(object cashRegisterId)
        {
            return Get<string>(SELECT_LAST_OPEN_SALE_IN_DAY, QueryParameter.Single("CashRegisterId", cashRegisterId));
        }

        internal string GetMaxDocumentNumberForZReport(object cashRegisterId, int zReportNumber)
        {
            return Get<string>(SELECT_LAST_SALE_IN_Z_REPORT, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) });
        }

        /// <summary>
        /// The first open sale is picked by the lowest Id after the last Z report, and its Number
        /// is returned.
        /// </summary>
        internal string GetMinOpenDocumentNumber(object cashRegisterId)
        {
            return Get<string>(SELECT_FIRST_OPEN_SALE_IN_DAY, QueryParameter.Single("CashRegisterId", cashRegisterId));
        }

        /// <summary>
        /// Combines the register and the report number to locate the report's FromDocumentId.
        /// </summary>
        internal string GetMinDocumentNumberForZReport(object cashRegisterId, int zReportNumber)
        {
            return Get<string>(SELECT_FIRST_SALE_IN_Z_REPORT, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) });
        }

        private static readonly string SELECT_FIRST_OPEN_SALE_IN_DAY = @"SELECT Number FROM Document WHERE Id = (SELECT MIN(D.Id) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 AND D.CashRegisterId=@CashRegisterId AND D.Id > (SELECT COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId))";

        private static readonly string SELECT_LAST_OPEN_SALE_IN_DAY = @"SELECT Number FROM Document WHERE Id = (SELECT MAX(D.Id) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 AND D.CashRegisterId=@CashRegisterId AND D.Id > (SELECT COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId))";

        /// <summary>
        /// Takes the smallest sale Id at or above the report's FromDocumentId. Only the lower bound
        /// is applied here.
        /// </summary>
        private static readonly string SELECT_FIRST_SALE_IN_Z_REPORT = @"SELECT Number FROM Document WHERE Id = (SELECT MIN(D.Id) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 AND D.CashRegisterId=@CashRegisterId AND D.Id >= (SELECT FromDocumentId FROM ZReport WHERE CashRegisterId=@CashRegisterId AND Number=@Number))";
        
        private static readonly string SELECT_LAST_SALE_IN_Z_REPORT = @"SELECT Number FROM Document WHERE Id = (SELECT MAX(D.Id) FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection = 2 AND D.CashRegisterId=@CashRegisterId AND D.Id <= (SELECT ToDocumentId FROM ZReport WHERE CashRegisterId=@CashRegisterId AND  Number=@Number))";
        #endregion

        #region Shift reports

        /// <summary>
        /// The six columns come in a fixed order shared with the credit-payment query: user Id,
        /// first name, last name, payment type Id, payment type name and signed amount. The
        /// shift-report extractor consumes both. Documents are attributed to their D.UserId. There
        /// is no WHERE clause, so callers must append one.
        /// </summary>
        private static readonly string SELECT_SHIFT_REPORTS_COLUMNS = @"SELECT  U.Id, 
                                                                                U.FirstName, 
                                                                                U.LastName, 
                                                                                PT.Id, 
                                                                                PT.Name, 
                                                                                SUM(CASE WHEN DT.StockDirection=1 THEN -P.Amount ELSE P.Amount END) 
                                                                        FROM    [User] U 
                                                                                INNER JOIN Document D ON D.UserId = U.Id
                                                                                INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                INNER JOIN Payment P ON P.DocumentId = D.Id
                                                                                INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId";
        /// <summary>
        /// Starts with a space and lists every non-aggregated column. Callers can extend it with ",
        /// DT.StockDirection" before the ORDER BY.
        /// </summary>
        private static readonly string _GROUP_BY_SHIFT_REPORTS = " GROUP   BY U.Id, U.FirstName, U.LastName, PT.Id, PT.Name ";

        /// <summary>
        /// Also groups by StockDirection, so one user and payment type can yield two rows, one per
        /// direction. The DESC order puts direction 2 before direction 1 within each user and
        /// payment type name.
        /// </summary>
        private static readonly string SELECT_OPEN_SALES_REPORTS_BY_DATE = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + SELECT_SHIFT_REPORTS_COLUMNS + " WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 " + _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART
                                                                            + _GROUP_BY_SHIFT_REPORTS + ", DT.StockDirection ORDER BY U.Id, Pt.Name, DT.StockDirection DESC";

        private static readonly string SELECT_SALES_REPORTS_BY_Z_NUMBER = _ID_VARIABLE_DECLARATION_FROM_ZREPORT + @"SELECT UserId,
                                                                                FirstName,
                                                                                LastName,
                                                                                PaymentTypeId,
                                                                                PaymentTypeName,
                                                                                SUM(Total) AS Total
                                                                            FROM (
                                                                                SELECT
                                                                                    U.Id AS UserId,
                                                                                    U.FirstName,
                                                                                    U.LastName,
                                                                                    CASE WHEN P.ZReportId = Z.Id THEN PT.Id ELSE 0 END AS PaymentTypeId,
                                                                                    CASE WHEN P.ZReportId = Z.Id THEN PT.Name ELSE NULL END AS PaymentTypeName,
                                                                                    CASE WHEN DT.StockDirection = 1 THEN - P.Amount ELSE P.Amount END AS Total,
                                                                                    CASE WHEN P.ZReportId = Z.Id THEN 1 ELSE 0 END AS IsPaid
                                                                                FROM [User] U
                                                                                    INNER JOIN Document D ON D.UserId = U.Id
                                                                                    INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                    INNER JOIN Payment P ON P.DocumentId = D.Id
                                                                                    INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId
                                                                                    INNER JOIN ZReport Z ON D.Id BETWEEN Z.FromDocumentId AND Z.ToDocumentId
                                                                                WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND Z.Id = @Id AND D.CashRegisterId = @CashRegisterId
                                                                            ) AS T
                                                                            GROUP BY UserId, FirstName, LastName, PaymentTypeId, PaymentTypeName, IsPaid
                                                                            ORDER BY IsPaid DESC, UserId, PaymentTypeName";

        /// <summary>
        /// Open shift totals grouped by user, payment type and direction, for documents after the
        /// last Z report.
        /// </summary>
        internal IEnumerable<ShiftReport> GetOpenSalesReport(object cashRegisterId)
        {
            return GetList<ShiftReport>(SELECT_OPEN_SALES_REPORTS_BY_DATE,
                QueryParameter.Single("CashRegisterId", cashRegisterId),
                shiftReportExtractor);
        }

        internal IEnumerable<ShiftReport> GetSalesReportForZReport(object cashRegisterId, int zReportNumber)
        {
            return GetList<ShiftReport>(SELECT_SALES_REPORTS_BY_Z_NUMBER, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) }, 
                shiftReportExtractor);
        }

        #endregion

        #region Tax report

        /// <summary>
        /// Returns one row per item-tax pair. The LEFT JOINs keep untaxed items with NULL tax
        /// columns. An item with two taxes appears twice, each row repeating its signed net total.
        /// Its Id in the first column is the same on every row of that item.
        /// </summary>
        private static readonly string _SELECT_OPEN_TAX_REPORTS = @" SELECT DI.Id,
                                                                            T.Id,
                                                                            T.Name,
                                                                            T.Rate,
                                                                            T.IsFixed,
                                                                            CASE WHEN DT.StockDirection=1 THEN -DIT.Amount ELSE DIT.Amount END,
                                                                            CASE WHEN DT.StockDirection=1 THEN -DI.TotalAfterDocumentDiscount ELSE DI.TotalAfterDocumentDiscount END
                                                                    FROM    Document D INNER JOIN
                                                                            DocumentItem DI ON DI.DocumentId = D.Id INNER JOIN
                                                                            DocumentType DT ON DT.Id = D.DocumentTypeId LEFT JOIN
                                                                            DocumentItemTax DIT ON DIT.DocumentItemId = DI.Id LEFT JOIN
                                                                            Tax T ON T.Id = DIT.TaxId
                                                                    WHERE   DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 ";

        /// <summary>
        /// Open scope: taxed lines of every document after the register's last Z report.
        /// </summary>
        private static readonly string SELECT_OPEN_TAX_REPORTS = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + _SELECT_OPEN_TAX_REPORTS + _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART;

        /// <summary>
        /// Reuses the same body, which has "OPEN" in its name, with the inclusive range of the
        /// numbered report.
        /// </summary>
        private static readonly string SELECT_TAX_REPORTS_BY_Z_REPORT_NUMBER = _FROM_AND_TO_VARIABLES_DECLARATION_FROM_ZREPORT + _SELECT_OPEN_TAX_REPORTS + _Z_REPORT_DOCUMENT_RANGE;

        /// <summary>
        /// Hands the item/tax rows to the shared tax extractor.
        /// </summary>
        internal IEnumerable<TaxReport> GetOpenTaxReports(object cashRegisterId)
        {
            return GetList<TaxReport>(SELECT_OPEN_TAX_REPORTS, 
                QueryParameter.Single("CashRegisterId", cashRegisterId),
                taxReportExtractor);
        }

        /// <summary>
        /// Same extractor, restricted to the numbered report's documents.
        /// </summary>
        internal IEnumerable<TaxReport> GetTaxReportsForZReport(object cashRegisterId, int zReportNumber)
        {
            return GetList<TaxReport>(SELECT_TAX_REPORTS_BY_Z_REPORT_NUMBER, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId), 
                new QueryParameter("Number", zReportNumber) },
                taxReportExtractor);
        }

        #endregion

        #region Sold items

        /// <summary>
        /// Covers only documents after the register's last Z report; there is no report-number
        /// form. Quantities are signed by StockDirection. Grouping by product and group names
        /// merges same-named products, and items without a group fall under a NULL group.
        /// </summary>
        private static readonly string SELECT_SOLD_ITEMS_FOR_Z_REPORT = @"  SELECT  P.Name AS Product, 
                                                                                    G.Name AS ProductGroup, 
                                                                                    SUM(CASE WHEN DT.StockDirection=1 THEN -DI.Quantity ELSE DI.Quantity END) AS Quantity
                                                                            FROM    Product P 
                                                                                    INNER JOIN DocumentItem DI ON DI.ProductId = P.Id
                                                                                    INNER JOIN Document D ON D.Id = DI.DocumentId
                                                                                    INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                                    LEFT JOIN ProductGroup G ON P.ProductGroupId = G.Id
                                                                            WHERE   DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND D.CashRegisterId=@CashRegisterId AND D.Id > (SELECT COALESCE(MAX(ToDocumentId),0) FROM ZReport WHERE CashRegisterId=@CashRegisterId)         
                                                                            GROUP BY P.Name, G.Name";

        /// <summary>
        /// Binds only the register; the open-scope cut-off is computed inside the SQL.
        /// </summary>
        internal IEnumerable<SoldItem> GetSoldItemsReport(object cashRegisterId)
        {
            return GetList<SoldItem>(SELECT_SOLD_ITEMS_FOR_Z_REPORT, 
                QueryParameter.Single("CashRegisterId", cashRegisterId),
                soldItemRowMapper);
        }

        #endregion

        #region Discounts granted

        /// <summary>
        /// Adds document-level and item-level discounts through UNION ALL. DiscountType 0 is
        /// treated as a percentage: total / ((100 - d) / 100) - total recovers the amount taken
        /// off. For example, 90 / 0.9 - 90 gives 10. Because 100 would divide by zero, it uses the
        /// Price × Quantity sum instead. Otherwise Discount itself is taken as the amount. COALESCE
        /// returns 0 when nothing matches.
        /// </summary>
        private static readonly string _SELECT_OPEN_DISCOUNTS_GRANTED_COLUMNS_TEMPLATE = @"SELECT COALESCE(SUM(T.TotalDiscount), 0) AS TotalDiscount FROM 
                                                                                 (
                                                                                    SELECT CASE WHEN DT.StockDirection=1 THEN ROUND(-1,2) ELSE ROUND(1,2) END * 
                                                                                        CASE WHEN D.DiscountType = 0 THEN 
                                                                                            CASE WHEN D.Discount = 100 THEN 
                                                                                            (
															                                    SELECT SUM(DI.Price * DI.Quantity) FROM DocumentItem DI WHERE DI.DocumentId = D.Id
														                                    ) 
                                                                                            ELSE 
                                                                                                (D.Total / ((ROUND(100,2) - D.Discount) / ROUND(100,2))) - D.Total END 
                                                                                        ELSE D.Discount END AS TotalDiscount
                                                                                    FROM Document D INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId 
                                                                                    WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 {0} AND D.Discount > 0 
                                                                                    UNION ALL
                                                                                    SELECT CASE WHEN DT.StockDirection=1 THEN ROUND(-1,2) ELSE ROUND(1,2) END * 
                                                                                            CASE WHEN DI.DiscountType = 0 THEN 
                                                                                                CASE WHEN DI.Discount = 100 THEN 
															                                        (DI.Price * DI.Quantity)
														                                        ELSE 
															                                        (DI.Total / ((ROUND(100,2) - DI.Discount) / ROUND(100,2))) - DI.Total END 
                                                                                            ELSE DI.Discount END AS TotalDiscount
                                                                                    FROM DocumentItem DI INNER JOIN Document D ON D.Id = DI.DocumentId INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId 
                                                                                    WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 {1} AND DI.Discount > 0
                                                                                 ) AS T ";

        /// <summary>
        /// {0} and {1} both receive the open-scope suffix. The template must contain no other curly
        /// braces, or string.Format would treat them as format items and throw during type
        /// initialization.
        /// </summary>
        private static readonly string SELECT_OPEN_DISCOUNTS_GRANTED = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + string.Format(_SELECT_OPEN_DISCOUNTS_GRANTED_COLUMNS_TEMPLATE, _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART, _LAST_Z_NUMBER_MAX_DOC_WHERE_CLAUSE_PART);

        private static readonly string SELECT_DISCOUNTS_GRANTED_BY_Z_REPORT_NUMBER = _FROM_AND_TO_VARIABLES_DECLARATION_FROM_ZREPORT + string.Format(_SELECT_OPEN_DISCOUNTS_GRANTED_COLUMNS_TEMPLATE, _Z_REPORT_DOCUMENT_RANGE, _Z_REPORT_DOCUMENT_RANGE);
        
        /// <summary>
        /// Reads the scalar as object and converts it to decimal. The COALESCE in the query keeps
        /// the value numeric even when there are no discounts.
        /// </summary>
        internal decimal GetOpenDiscountsGranted(object cashRegisterId)
        {
            return Convert.ToDecimal(Get<object>(SELECT_OPEN_DISCOUNTS_GRANTED, QueryParameter.Single("CashRegisterId", cashRegisterId)));
        }

        /// <summary>
        /// Returns 0 for an unknown report number, since the NULL range matches nothing and
        /// COALESCE takes over.
        /// </summary>
        internal decimal GetDiscountsGrantedForZReport(object cashRegisterId, int zReportNumber)
        {
            return Convert.ToDecimal(Get<object>(SELECT_DISCOUNTS_GRANTED_BY_Z_REPORT_NUMBER, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) }));
        }

        #endregion

        #region Credit payments

        /// <summary>
        /// Sums, per document with PaidStatus 1, an amount that depends on its payments. With no
        /// payment rows, the whole Total counts. Each payment whose type has MarkAsPaid 0 adds its
        /// own Amount, and other payments add 0. Example: a document of 100 with a MarkAsPaid-0
        /// payment of 60 and a MarkAsPaid-1 payment of 40 adds 60. StockDirection 1 documents count
        /// negatively.
        /// </summary>
        private static readonly string SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER = @" SELECT  COALESCE(SUM((CASE WHEN P.Id IS NULL THEN D.Total WHEN PT.MarkAsPaid = 0 THEN P.Amount ELSE 0 END) * (CASE WHEN DT.StockDirection=1 THEN -1.00 ELSE 1.00 END)), 0)
                                                                                    FROM    Document D 
                                                                                            INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                                            INNER JOIN Customer C ON C.Id = D.CustomerId
                                                                                            LEFT JOIN Payment P ON P.DocumentId = D.Id
                                                                                            LEFT JOIN PaymentType PT ON P.PaymentTypeId = PT.Id
                                                                                    WHERE   DT.DocumentCategoryId = 2 
                                                                                            AND DT.StockDirection > 0 
                                                                                            AND D.PaidStatus=1
                                                                                            AND D.CustomerId = @CustomerId";

        /// <summary>
        /// Payments are attributed to P.UserId, the user on the payment row. The sales shift report
        /// instead uses the document's user. The column order matches SELECT_SHIFT_REPORTS_COLUMNS,
        /// so the same extractor reads both.
        /// </summary>
        private static readonly string _SELECT_CREDIT_PAYMENTS_COLLECTED_COLUMNS = @"SELECT U.Id,
                                                                                            U.FirstName, 
                                                                                            U.LastName,  
                                                                                            PT.Id,
                                                                                            PT.Name,
                                                                                            SUM(CASE WHEN DT.StockDirection=1 THEN -P.Amount ELSE P.Amount END)
                                                                                    FROM    [User] U 
                                                                                            INNER JOIN Payment P ON P.UserId = U.Id
                                                                                            INNER JOIN Document D ON D.Id = P.DocumentId
                                                                                            INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                            INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId ";

        private static readonly string SELECT_OPEN_CREDIT_PAYMENTS_COLLECTED = _FROM_VARIABLE_DECLARATION_FROM_ZREPORT + _SELECT_CREDIT_PAYMENTS_COLLECTED_COLUMNS
                                                                                    + @" WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND D.CashRegisterId = @CashRegisterId AND D.Id <= @From AND P.ZReportId IS NULL "
                                                                                    + _GROUP_BY_SHIFT_REPORTS + ", DT.StockDirection ORDER BY U.Id, PT.Name, DT.StockDirection DESC";


        private static readonly string SELECT_CREDIT_PAYMENTS_COLLECTED_BY_Z_REPORT_NUMBER = _ID_AND_FROM_VARIABLE_DECLARATION_FROM_ZREPORT + _SELECT_CREDIT_PAYMENTS_COLLECTED_COLUMNS
                                                                                    + @" WHERE DT.DocumentCategoryId = 2 AND DT.StockDirection <> 0 AND P.ZReportId = @Id AND P.DocumentId < @From "
                                                                                    + _GROUP_BY_SHIFT_REPORTS + ", DT.StockDirection ORDER BY U.Id, PT.Name, DT.StockDirection DESC";

        /// <summary>
        /// Converts the scalar to decimal. The COALESCE in the query makes a customer with no
        /// matching documents read as 0.
        /// </summary>
        internal decimal GetOutstandingBalance(object customerId)
        {
            return Convert.ToDecimal(Get<object>(SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER, QueryParameter.Single("CustomerId", customerId)));
        }

        /// <summary>
        /// Feeds the collected-payment rows to the shift extractor, in the same column layout as
        /// the sales shift report.
        /// </summary>
        internal IEnumerable<ShiftReport> GetOpenCollectedCreditPayments(object cashRegisterId)
        {
            return GetList<ShiftReport>(SELECT_OPEN_CREDIT_PAYMENTS_COLLECTED, QueryParameter.Single("CashRegisterId", cashRegisterId), shiftReportExtractor);
        }

        internal IEnumerable<ShiftReport> GetCollectedCreditPayments(object cashRegisterId, int zReportNumber)
        {
            return GetList<ShiftReport>(SELECT_CREDIT_PAYMENTS_COLLECTED_BY_Z_REPORT_NUMBER, new[] {
                new QueryParameter("CashRegisterId", cashRegisterId),
                new QueryParameter("Number", zReportNumber) },
                shiftReportExtractor);
        }

        #endregion

        #endregion
    }
}
