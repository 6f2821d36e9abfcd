/*
 * Stores and reads the cost data behind the moving average price: it writes a product's cost,
 * price and markup together with the cost on a document's item, and it reads or rewrites item
 * costs by stock date. The read methods find the latest cost before a date, the next document of
 * type 1 after a date, and the ids of type 1 documents from a date on. UpdateCostPriceInDocuments
 * then rewrites item costs over an open date window. Every query runs through the base
 * Repository's Execute, Get or GetList with colon-prefixed named parameters.
 */
using System;
using System.Collections.Generic;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.MovingAveragePrice.Models;

namespace Brinevex.Pos.MovingAveragePrice.Lite.Data
{
    internal class MovingAveragePriceRepository  : Repository
    {
        /// <summary>
        /// Cost is bound to the payload's CostPrice, while Price and Markup come from the payload's
        /// Product.
        /// </summary>
        private static readonly string UPDATE_PRODUCT_PRICES_AND_MARKUP = "UPDATE Product SET Cost=:Cost, Price=:Price, Markup=:Markup WHERE Id=:Id";
        /// <summary>
        /// This matches by document and product, so every item of that product in the document gets
        /// the same cost.
        /// </summary>
        private static readonly string UPDATE_DOCUMENT_ITEM_COST_PRICE = "UPDATE DocumentItem SET ProductCost=:Price WHERE DocumentId=:DocumentId AND ProductId=:ProductId";
        /// <summary>
        /// The strict "&lt;" leaves out a document on the same stock date, and the descending order
        /// with LIMIT 1 picks the nearest earlier one.
        /// </summary>
        private static readonly string SELECT_COST_PRICE_BEFORE_DATE = "SELECT ProductCost FROM DocumentItem I INNER JOIN Document D ON D.Id = I.DocumentId WHERE I.ProductId=:ProductId AND D.StockDate < :StockDate ORDER BY D.StockDate DESC LIMIT 1;";
        /// <summary>
        /// The strict "&gt;" with ascending order and LIMIT 1 gives the earliest later stock date
        /// among type 1 documents for the product.
        /// </summary>
        private static readonly string GET_NEXT_PURCHASE ="SELECT StockDate FROM Document D INNER JOIN DocumentItem I ON I.DocumentId = D.Id WHERE I.ProductId=:ProductId AND DocumentTypeId=1 AND StockDate > :StartDate ORDER BY StockDate LIMIT 1;";
        /// <summary>
        /// The "&gt;=" is inclusive, so a document dated exactly at Start is listed, and the ids
        /// come back oldest first.
        /// </summary>
        private static readonly string SELECT_PURCHASE_IDS = "SELECT D.Id FROM DocumentItem I INNER JOIN Document D ON D.Id = I.DocumentId WHERE I.ProductId=:ProductId AND D.DocumentTypeId=1 AND D.StockDate >= :Start ORDER BY D.StockDate";
        /// <summary>
        /// Both bounds are exclusive, so only items with stock dates strictly between StartDate and
        /// EndDate change, and a null EndDate removes the upper bound.
        /// </summary>
        private static readonly string UPDATE_COST_PRICE_BY_DATE = "UPDATE DocumentItem SET ProductCost=:CostPrice WHERE Id IN (SELECT I.Id FROM Document D INNER JOIN DocumentItem I ON I.DocumentId = D.Id WHERE I.ProductId=:ProductId AND D.StockDate > :StartDate AND (:EndDate IS NULL OR D.StockDate < :EndDate));";

        /// <summary>
        /// Both statements write payload.CostPrice, so the product row and this document's item end
        /// up with the same cost.
        /// </summary>
        public void UpdateProductAndDocumentCostPrice(MovingAveragePricePayload payload)
        {
            Execute(UPDATE_PRODUCT_PRICES_AND_MARKUP,
                        new SQLiteQueryParameter("Id", payload.Product.Id),
                        new SQLiteQueryParameter("Markup", payload.Product.Markup),
                        new SQLiteQueryParameter("Price", payload.Product.Price),
                        new SQLiteQueryParameter("Cost", payload.CostPrice));

            // Update current document
            Execute(UPDATE_DOCUMENT_ITEM_COST_PRICE,
                        new SQLiteQueryParameter("DocumentId", payload.Document.Id),
                        new SQLiteQueryParameter("ProductId", payload.Product.Id),
                        new SQLiteQueryParameter("Price", payload.CostPrice));
        }

        internal IEnumerable<object> GetPurchaseDocumentIdsFor(Product product, DateTime from)
        {
            return GetList<object>(SELECT_PURCHASE_IDS,
                                          new SQLiteQueryParameter("ProductId", product.Id),
                                          new SQLiteQueryParameter("Start", from));
        }

        /// <summary>
        /// A null result, for example when no earlier document exists, becomes 0 through the "?? 0"
        /// before the conversion.
        /// </summary>
        internal decimal GetProductCostPriceBefore(DateTime stockDate, object productId)
        {
            return Convert.ToDecimal(Get<object>(SELECT_COST_PRICE_BEFORE_DATE,
                new SQLiteQueryParameter("ProductId", productId),
                new SQLiteQueryParameter("StockDate", stockDate)) ?? 0);
        }

        internal DateTime? GetNextPurchaseStockDate(Product product, DateTime currentStockDate)
        {
            return Get<DateTime?>(GET_NEXT_PURCHASE,
                                new SQLiteQueryParameter("ProductId", product.Id),
                                new SQLiteQueryParameter("StartDate", currentStockDate));
        }

        /// <summary>
        /// When endDate is null, the SQL's "IS NULL" test makes the update reach every later item
        /// after startDate.
        /// </summary>
        internal void UpdateCostPriceInDocuments(Product product, DateTime startDate, DateTime? endDate, decimal price)
        {
            var p = new[]
            {
                new SQLiteQueryParameter("ProductId", product.Id),
                new SQLiteQueryParameter("StartDate", startDate),
                new SQLiteQueryParameter("EndDate", endDate),
                new SQLiteQueryParameter("CostPrice", price)
            };

            Execute(UPDATE_COST_PRICE_BY_DATE, p);
        }
    }
}
