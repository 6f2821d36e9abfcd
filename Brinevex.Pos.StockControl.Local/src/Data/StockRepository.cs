/*
 * SQLite storage of per-product stock and of the stock history derived from document items.
 * UpdateQuantity and the reset methods maintain the Stock table. GetQuantity with a date rebuilds
 * an earlier quantity by subtracting the movements from that date on. GetStockItems builds a
 * filtered product query with valued totals, and the history methods map documents through
 * HistoryMapper.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.StockControl.Local.Data
{
    /// <summary>
    /// Stock quantities of the Lite storage (one row per product in Stock) and the stock
    /// movements of its documents: an incoming type adds the item's quantity, an outgoing one
    /// takes it away and an inventory count adds the counted less the expected quantity, on the
    /// document's stock date.
    /// </summary>
    public class StockRepository : Repository
    {
        /// <summary>
        /// Signed stock change of one document item. The EditorType = 1 test comes first, so a
        /// count row uses counted less expected whatever its StockDirection. Example: counted 7,
        /// expected 10, gives -3; an item of a StockDirection 2 type with quantity 4 gives -4; any
        /// other type gives 0.
        /// </summary>
        private const string CHANGE = "(CASE WHEN DT.EditorType = 1 THEN DI.Quantity - DI.ExpectedQuantity WHEN DT.StockDirection = 1 THEN DI.Quantity WHEN DT.StockDirection = 2 THEN -DI.Quantity ELSE 0 END)";
        /// <summary>
        /// Shared join from each document item to its document and document type; the queries below
        /// append their own WHERE clause to it.
        /// </summary>
        private const string MOVEMENTS = " FROM DocumentItem DI INNER JOIN Document D ON D.Id = DI.DocumentId INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId ";

        /// <summary>
        /// This and INSERT_QUANTITY share the ProductId and Quantity parameters, so UpdateQuantity
        /// can pass one array to both.
        /// </summary>
        private static readonly string UPDATE_QUANTITY = "UPDATE Stock SET Quantity = Quantity + :Quantity WHERE ProductId = :ProductId";
        private static readonly string INSERT_QUANTITY = "INSERT INTO Stock (ProductId, Quantity) VALUES (:ProductId, :Quantity)";
        private static readonly string SELECT_QUANTITY = "SELECT Quantity FROM Stock WHERE ProductId = :ProductId";
        private static readonly string RESET_QUANTITY = "UPDATE Stock SET Quantity = 0 WHERE ProductId = :ProductId";
        private static readonly string RESET_QUANTITIES = "DELETE FROM Stock";
        /// <summary>
        /// Sum of the signed changes of every document whose stock date is on or after the date,
        /// the date itself included.
        /// </summary>
        private static readonly string SELECT_CHANGE_AFTER = "SELECT SUM(" + CHANGE + ")" + MOVEMENTS + "WHERE DI.ProductId = :ProductId AND D.StockDate >= :Date";
        /// <summary>
        /// DISTINCT gives one row per document even when it holds the product on several items.
        /// Start is inclusive and End exclusive, and only documents that move stock or are counts
        /// are listed.
        /// </summary>
        private static readonly string SELECT_HISTORY = "SELECT DISTINCT D.Id, D.Number, D.Date, D.StockDate, DT.Id, DT.Name, DT.StockDirection, DT.EditorType" + MOVEMENTS +
            "WHERE DI.ProductId = :ProductId AND D.StockDate >= :Start AND D.StockDate < :End AND (DT.StockDirection <> 0 OR DT.EditorType = 1) ORDER BY D.StockDate";
        /// <summary>
        /// The product's most recent count by stock date; LIMIT 1 keeps only that one document.
        /// </summary>
        private static readonly string SELECT_LAST_COUNT = "SELECT D.Id, D.Number, D.Date, D.StockDate, DT.Id, DT.Name, DT.StockDirection, DT.EditorType" + MOVEMENTS +
            "WHERE DI.ProductId = :ProductId AND DT.EditorType = 1 ORDER BY D.StockDate DESC LIMIT 1";
        /// <summary>
        /// The newest count, strictly after the date, of any product on the given document. The
        /// document itself is excluded, and a null DocumentId is compared with -1.
        /// </summary>
        private static readonly string SELECT_COUNT_AFTER = "SELECT D.Id, D.Number, D.Date, D.StockDate, DT.Id, DT.Name, DT.StockDirection, DT.EditorType" + MOVEMENTS +
            "WHERE DT.EditorType = 1 AND D.Id <> IFNULL(:DocumentId, -1) AND D.StockDate > :Date AND DI.ProductId IN (SELECT ProductId FROM DocumentItem WHERE DocumentId = :DocumentId) ORDER BY D.StockDate DESC LIMIT 1";
        private static readonly string UPDATE_EXPECTED = "UPDATE DocumentItem SET ExpectedQuantity = :ExpectedQuantity WHERE Id = :Id";
        /// <summary>
        /// Only non-service products are listed; the base WHERE lets filters be appended with AND.
        /// A missing Stock row reads as 0, and the last column sums the rates of the product's
        /// non-fixed taxes, 0 when it has none.
        /// </summary>
        private static readonly string SELECT_ITEMS = @"SELECT P.Id, P.Name, P.Code, P.Price, P.Cost, P.IsTaxInclusivePrice, G.Id, G.Name, IFNULL(S.Quantity, 0),
                (SELECT IFNULL(SUM(T.Rate), 0) FROM ProductTax PT INNER JOIN Tax T ON T.Id = PT.TaxId WHERE PT.ProductId = P.Id AND T.IsFixed = 0)
                FROM Product P LEFT JOIN Stock S ON S.ProductId = P.Id LEFT JOIN ProductGroup G ON G.Id = P.ProductGroupId WHERE P.IsService = 0";

        private static readonly StockItemMapper itemMapper = new StockItemMapper();
        private static readonly HistoryMapper historyMapper = new HistoryMapper();

        /// <summary>
        /// Adds the change to the stored quantity, creating the row when none exists. Example: no
        /// row and +5 inserts 5; a later -2 updates it to 3.
        /// </summary>
        internal void UpdateQuantity(object productId, decimal quantity)
        {
            var parameters = new[] { new SQLiteQueryParameter("ProductId", productId), new SQLiteQueryParameter("Quantity", quantity) };

            // Zero affected rows means the product has no Stock row yet, so the same change
            // becomes its starting quantity.
            if (Execute(UPDATE_QUANTITY, parameters) == 0)
            {
                Execute(INSERT_QUANTITY, parameters);
            }
        }

        internal decimal GetQuantity(object productId)
        {
            return Get<decimal>(SELECT_QUANTITY, SQLiteQueryParameter.Single("ProductId", productId));
        }

        /// <summary>
        /// The quantity before the documents of the date and after it moved the stock.
        /// </summary>
        internal decimal GetQuantity(object productId, DateTime date)
        {
            // Example: stored 10, with +5 incoming and -3 outgoing from the date on, gives 10 - 2
            // = 8.
            return GetQuantity(productId) - Get<decimal>(SELECT_CHANGE_AFTER, new SQLiteQueryParameter("ProductId", productId), new SQLiteQueryParameter("Date", date));
        }

        /// <summary>
        /// Returns the quantity held before the reset; the row is kept, set to 0.
        /// </summary>
        internal decimal ResetQuantity(object productId)
        {
            var quantity = GetQuantity(productId);
            Execute(RESET_QUANTITY, SQLiteQueryParameter.Single("ProductId", productId));
            return quantity;
        }

        /// <summary>
        /// Removes every row, so products read 0 through the LEFT JOIN, and the next UpdateQuantity
        /// inserts a fresh row.
        /// </summary>
        internal void ResetQuantities()
        {
            Execute(RESET_QUANTITIES);
        }

        internal IEnumerable<StockItem> GetStockItems(StockFilter filter)
        {
            var sql = SELECT_ITEMS;
            var parameters = new List<SQLiteQueryParameter>();

            // Appends one AND condition together with its parameter, keeping sql and parameters in
            // step.
            void Where(string condition, string name, object value)
            {
                sql += " AND " + condition;
                parameters.Add(new SQLiteQueryParameter(name, value));
            }

            // Name and Wildcard match anywhere in the text, while Code and Barcode must match
            // exactly; Wildcard tries both name and code.
            if (!string.IsNullOrEmpty(filter.Name)) Where("P.Name LIKE :Name", "Name", "%" + filter.Name + "%");
            if (!string.IsNullOrEmpty(filter.Code)) Where("P.Code = :Code", "Code", filter.Code);
            if (!string.IsNullOrEmpty(filter.Barcode)) Where("EXISTS (SELECT 1 FROM Barcode B WHERE B.ProductId = P.Id AND B.Value = :Barcode)", "Barcode", filter.Barcode);
            if (!string.IsNullOrEmpty(filter.Wildcard)) Where("(P.Name LIKE :Wildcard OR P.Code LIKE :Wildcard)", "Wildcard", "%" + filter.Wildcard + "%");

            var groups = filter.ProductGroups?.Select(x => x.Id).ToList();
            if (groups != null && groups.Count > 0)
            {
                // One named parameter per group. Example: two groups give "IN (:Group0, :Group1)".
                // A null or empty group list adds no condition.
                sql += " AND P.ProductGroupId IN (" + string.Join(", ", groups.Select((x, i) => ":Group" + i)) + ")";
                parameters.AddRange(groups.Select((x, i) => new SQLiteQueryParameter("Group" + i, x)));
            }

            // The quantity choices add up: none chosen shows every product.
            var quantities = new List<string>();
            if (filter.NegativeQuantities) quantities.Add("IFNULL(S.Quantity, 0) < 0");
            if (filter.ZeroQuantities) quantities.Add("IFNULL(S.Quantity, 0) = 0");
            if (filter.NonZeroQuantities) quantities.Add("IFNULL(S.Quantity, 0) <> 0");
            if (quantities.Count > 0)
            {
                sql += " AND (" + string.Join(" OR ", quantities) + ")";
            }

            // The WHERE is complete here, so the ordering goes last.
            return GetList(sql + " ORDER BY P.Name", parameters.ToArray(), itemMapper);
        }

        internal IEnumerable<StockHistoryItem> GetHistory(object productId, DateTime start, DateTime end)
        {
            return GetList(SELECT_HISTORY, new[] { new SQLiteQueryParameter("ProductId", productId), new SQLiteQueryParameter("Start", start), new SQLiteQueryParameter("End", end) }, historyMapper);
        }

        internal StockHistoryItem GetLastInventoryCount(object productId)
        {
            return Get(SELECT_LAST_COUNT, SQLiteQueryParameter.Single("ProductId", productId), historyMapper);
        }

        /// <summary>
        /// An inventory count of one of the document's products taken after the date.
        /// </summary>
        internal StockHistoryItem GetInventoryCountAfter(object documentId, DateTime date)
        {
            return Get(SELECT_COUNT_AFTER, new[] { new SQLiteQueryParameter("DocumentId", documentId), new SQLiteQueryParameter("Date", date) }, historyMapper);
        }

        internal void UpdateExpectedQuantity(object itemId, decimal expectedQuantity)
        {
            Execute(UPDATE_EXPECTED, new SQLiteQueryParameter("Id", itemId), new SQLiteQueryParameter("ExpectedQuantity", expectedQuantity));
        }

        /// <summary>
        /// Reads columns by position, so its indexes must follow SELECT_ITEMS' column order.
        /// </summary>
        private class StockItemMapper : IRowMapper<StockItem>
        {
            public StockItem Map(System.Data.SQLite.SQLiteDataReader record)
            {
                var product = new Product
                {
                    Id = record.GetValue(0),
                    Name = record.GetString(1),
                    Code = record.IsDBNull(2) ? null : record.GetString(2),
                    Price = record.GetDecimalOrZero(3),
                    Cost = record.GetDecimalOrZero(4),
                    IsTaxInclusivePrice = record.GetBoolean(5),
                    Group = record.IsDBNull(6) ? null : new ProductGroup { Id = record.GetValue(6), Name = record.GetString(7) }
                };
                var quantity = record.GetDecimalOrZero(8);
                // The summed percentage as a fraction; example: 20 becomes 0.2.
                var rate = record.GetDecimalOrZero(9) / 100m;

                // A tax-inclusive price holds the tax; the cost never does.
                var priceBeforeTax = product.IsTaxInclusivePrice ? product.Price / (1 + rate) : product.Price;

                // Example: price 12 including 20% tax, quantity 3 and cost 5 give 10 before tax,
                // totals 30 and 36, and costs 15 and 18.
                return new StockItem
                {
                    Product = product,
                    Quantity = quantity,
                    TotalBeforeTax = quantity * priceBeforeTax,
                    TotalAfterTax = quantity * priceBeforeTax * (1 + rate),
                    TotalCostBeforeTax = quantity * product.Cost,
                    TotalCost = quantity * product.Cost * (1 + rate)
                };
            }
        }

        /// <summary>
        /// Used by the history, last-count and count-after queries, which all select the same eight
        /// columns in this order.
        /// </summary>
        private class HistoryMapper : IRowMapper<StockHistoryItem>
        {
            public StockHistoryItem Map(System.Data.SQLite.SQLiteDataReader record)
            {
                // A document with no stock date gets DateTime.MinValue, and the two type columns
                // are cast straight to their enums.
                return new StockHistoryItem
                {
                    Document = new Document
                    {
                        Id = record.GetValue(0),
                        Number = record.GetString(1),
                        Date = record.GetDateTime(2),
                        StockDate = record.IsDBNull(3) ? DateTime.MinValue : record.GetDateTime(3),
                        DocumentType = new DocumentType { Id = record.GetValue(4), Name = record.GetString(5), StockDirection = (Core.StockDirection)record.GetInt32(6), EditorType = (Core.EditorType)record.GetInt32(7) }
                    }
                };
            }
        }
    }
}
