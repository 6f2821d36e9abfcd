/*
 * Reads and writes product cost prices stored in the Product table and on DocumentItem rows,
 * joining items to their Document to filter by product and stock date. Every method passes named
 * QueryParameters to one of the SQL strings at the end of the class through the base Repository's
 * Execute, Get or GetList. The reads give the last cost before a date, the next DocumentTypeId 1
 * stock date, and the ids of such documents from a date onward. The writes set the cost on the
 * product, on one document's items, or on all items in a date window.
 */
using System;
using System.Collections.Generic;
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.MovingAveragePrice.Models;

namespace Brinevex.Pos.MovingAveragePrice.Pro.Data
{
    internal class MovingAveragePriceRepository : Repository
    {
        /// <summary>
        /// Updated cost price in document and product price.
        /// </summary>
        /// <param name="payload">Payload.</param>
        public void UpdateProductAndDocumentCostPrice(MovingAveragePricePayload payload)
        {
            // The product row gets Cost from payload.CostPrice along with the payload's Price and
            // Markup; then the items of payload.Document for that product get the same cost, so
            // product and document agree after the call.
            Execute(UPDATE_PRODUCT_COST_PRICE, new[] {
                new QueryParameter("Id", payload.Product.Id),
                new QueryParameter("Markup", payload.Product.Markup),
                new QueryParameter("Price", payload.Product.Price),
                new QueryParameter("Cost", payload.CostPrice) });

            Execute(UPDATE_DOCUMENT_ITEM_COST_PRICE, new[] {
                new QueryParameter("DocumentId", payload.Document.Id),
                new QueryParameter("ProductId", payload.Product.Id),
                new QueryParameter("Price", payload.CostPrice) });
        }

        internal decimal GetProductCostPriceBefore(DateTime stockDate, object productId)
        {
            // The query looks at items of any document type dated strictly before stockDate,
            // newest first. When Get returns null because no such item exists, the ?? turns it
            // into 0, so a product with no earlier history reports a cost of 0.
            return Convert.ToDecimal(Get<object>(SELECT_COST_PRICE_BEFORE_DATE, new[] {
              new QueryParameter("ProductId", productId),
              new QueryParameter("StockDate", stockDate) }) ?? 0);
        }

        internal IEnumerable<object> GetPurchaseDocumentIdsFor(Product product, DateTime start)
        {
            return GetList<object>(SELECT_PURCHASE_IDS, new[] {
                 new QueryParameter("ProductId", product.Id),
                 new QueryParameter("Start", start) });
        }

        internal DateTime? GetNextPurchaseStockDate(Product product, DateTime currentStockDate)
        {
            // Returns null when no later DocumentTypeId 1 document holds the product; the
            // comparison is strict, so a document dated exactly currentStockDate is not returned.
            return Get<DateTime?>(GET_NEXT_PURCHASE, new[] {
                new QueryParameter("ProductId", product.Id),
                new QueryParameter("StartDate", currentStockDate) });
        }

        internal void UpdateCostPriceInDocuments(Product product, DateTime startDate, DateTime? endDate, decimal price)
        {
            var param = new[] {
                     new QueryParameter("ProductId", product.Id),
                     new QueryParameter("StartDate", startDate),
                     new QueryParameter("EndDate", endDate),
                     new QueryParameter("CostPrice", price),
                 };

            // Both bounds are exclusive and a null endDate leaves the window open: with start S
            // and end E, items dated exactly S or E keep their cost, and with no end every item
            // dated after S is updated.
            Execute(UPDATE_COST_PRICE_BY_DATE, param);
        }

        static readonly string UPDATE_PRODUCT_COST_PRICE = "UPDATE Product SET Cost=@Cost, Price=@Price, Markup=@Markup WHERE Id=@Id";
        static readonly string UPDATE_DOCUMENT_ITEM_COST_PRICE = "UPDATE DocumentItem SET ProductCost=@Price WHERE DocumentId=@DocumentId AND ProductId=@ProductId";
        static readonly string SELECT_COST_PRICE_BEFORE_DATE = "SELECT TOP 1 ProductCost FROM DocumentItem I INNER JOIN Document D ON D.Id = I.DocumentId WHERE I.ProductId=@ProductId AND D.StockDate < @StockDate ORDER BY D.StockDate DESC";
        static readonly string GET_NEXT_PURCHASE = "SELECT TOP 1 StockDate FROM Document D INNER JOIN DocumentItem I ON I.DocumentId = D.Id WHERE I.ProductId=@ProductId AND DocumentTypeId=1 AND StockDate > @StartDate ORDER BY StockDate";
        static readonly string SELECT_PURCHASE_IDS = "SELECT D.Id FROM DocumentItem I INNER JOIN Document D ON D.Id = I.DocumentId WHERE I.ProductId=@ProductId AND D.DocumentTypeId=1 AND D.StockDate >= @Start ORDER BY D.StockDate";
        static readonly string UPDATE_COST_PRICE_BY_DATE = "UPDATE DocumentItem SET ProductCost=@CostPrice WHERE Id IN (SELECT I.Id FROM Document D INNER JOIN DocumentItem I ON I.DocumentId = D.Id WHERE I.ProductId=@ProductId AND D.StockDate > @StartDate AND (@EndDate IS NULL OR D.StockDate < @EndDate));";
    }
}
