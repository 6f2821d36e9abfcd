/*
 * Reads and saves a product's stock control rule, and picks from given product ids those whose
 * quantity is low.
 */
using Brinevex.Pos.StockControl.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.StockControl.Services
{
    public interface IStockControlService
    {
        StockControlRule GetByProductId(object productId);

        bool Save(StockControlRule rule);

        IEnumerable<object> GetLowQuantityProductIdsFrom(IEnumerable<object> productIds);
    }
}
