/*
 * Serves stock-control rule lookups, low-stock product filtering and saving through
 * IStockControlService by passing each call straight to the data repository and returning its
 * result unchanged.
 */
using Brinevex.Pos.StockControl.Networking.Data;
using Brinevex.Pos.StockControl.Models;
using Brinevex.Pos.StockControl.Services;
using System.Collections.Generic;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.StockControl.Networking.Services
{
    public class StockControlService : IStockControlService
    {
        /// <summary>
        /// Static, so one repository is created with the class and shared by every service
        /// instance.
        /// </summary>
        private static readonly StockControlRepository repo = new StockControlRepository();
        
        public StockControlRule GetByProductId(object productId)
        {
            return repo.GetRulesByProductId(productId);
        }

        public IEnumerable<object> GetLowQuantityProductIdsFrom(IEnumerable<object> productIds)
        {
            return repo.GetLowQuantityProductIdsFrom(productIds);
        }

        public bool Save(StockControlRule rule)
        {
            return repo.Save(rule);
        }
    }
}
