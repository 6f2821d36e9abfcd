using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Contract for stock quantities, stock history and inventory counts.
    /// </summary>
    public interface IStockService
    {
        /// <summary>
        /// Updates stock quantity of product in warehouse.
        /// </summary>
        /// <param name="product">Product.</param>
        /// <param name="warehouse">Warehouse.</param>
        /// <param name="quantity">Quantity to add to current in stock quantity</param>
        void UpdateStockQuantity(Product product, Warehouse warehouse, decimal quantity);

        /// <summary>
        /// Gets all stock items.
        /// </summary>
        /// <param name="filter">Filter.</param>
        IEnumerable<StockItem> GetStockItems(StockFilter filter);

        /// <summary>
        /// Resets the stock quantity for specified warehouse.
        /// </summary>
        decimal ResetStockQuantities(object productId, object warehouseId);

        /// <summary>
        /// Resets all stock quantities.
        /// </summary>
        void ResetStockQuantities();

        /// <summary>
        /// Gets stock quantity of product in warehouse.
        /// </summary>
        decimal GetStockQuantity(object productId, object warehouseId);

        /// <summary>
        /// Gets stock quantity of product in warehouse on specified date.
        /// </summary>
        decimal GetStockQuantity(object productId, object warehouseId, DateTime date);

        /// <summary>
        /// Stock movements of one product in one warehouse within the range.
        /// </summary>
        IEnumerable<StockHistoryItem> GetStockHistory(Product product, Warehouse warehouse, DateTime start, DateTime end);

        /// <summary>
        /// Latest inventory count for the product in the warehouse.
        /// </summary>
        StockHistoryItem GetLastInventoryCount(Product product, Warehouse warehouse);
        /// <summary>
        /// Inventory count linked to a document.
        /// </summary>
        StockHistoryItem GetLastInventoryCount(Document document);
        /// <summary>
        /// Lookup for a document moved to a new stock date, so the count before that date can be
        /// found.
        /// </summary>
        StockHistoryItem GetLastInventoryCount(Document document, DateTime newStockDate);

        /// <summary>
        /// Corrects the expected quantity stored on a stock history item.
        /// </summary>
        void FixExpectedQantity(StockHistoryItem item);
    }
}
