using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.StockControl.Local.Data;
using Brinevex.Storage.Local.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.StockControl.Local.Services
{
    /// <summary>
    /// Stock quantities and history on the Lite storage. It keeps one quantity per product, so the
    /// warehouse is not used.
    /// </summary>
    public class StockService : LocalService, IStockService
    {
        private readonly StockRepository repo;

        public StockService()
        {
            repo = InitializeRepository<StockRepository>();
        }

        public StockService(string dataFile) : base(dataFile)
        {
            repo = InitializeRepository<StockRepository>();
        }

        public void UpdateStockQuantity(Product product, Warehouse warehouse, decimal quantity)
        {
            repo.UpdateQuantity(product.Id, quantity);
        }

        public IEnumerable<StockItem> GetStockItems(StockFilter filter)
        {
            return repo.GetStockItems(filter);
        }

        public decimal ResetStockQuantities(object productId, object warehouseId)
        {
            return repo.ResetQuantity(productId);
        }

        public void ResetStockQuantities()
        {
            repo.ResetQuantities();
        }

        public decimal GetStockQuantity(object productId, object warehouseId)
        {
            return repo.GetQuantity(productId);
        }

        public decimal GetStockQuantity(object productId, object warehouseId, DateTime date)
        {
            return repo.GetQuantity(productId, date);
        }

        public IEnumerable<StockHistoryItem> GetStockHistory(Product product, Warehouse warehouse, DateTime start, DateTime end)
        {
            return repo.GetHistory(product.Id, start, end);
        }

        public StockHistoryItem GetLastInventoryCount(Product product, Warehouse warehouse)
        {
            return repo.GetLastInventoryCount(product.Id);
        }

        /// <summary>
        /// An inventory count taken after the document's stock date, which the document can no
        /// longer change.
        /// </summary>
        public StockHistoryItem GetLastInventoryCount(Document document)
        {
            return repo.GetInventoryCountAfter(document.Id, document.StockDate);
        }

        public StockHistoryItem GetLastInventoryCount(Document document, DateTime newStockDate)
        {
            return repo.GetInventoryCountAfter(document.Id, newStockDate < document.StockDate ? newStockDate : document.StockDate);
        }

        /// <summary>
        /// The expected quantity of each item of the count is the stock on its date before the count.
        /// </summary>
        public void FixExpectedQantity(StockHistoryItem item)
        {
            foreach (var line in item.Document.Items.Where(x => x.Id != null))
            {
                repo.UpdateExpectedQuantity(line.Id, repo.GetQuantity(line.Product.Id, item.Document.StockDate));
            }
        }
    }
}
