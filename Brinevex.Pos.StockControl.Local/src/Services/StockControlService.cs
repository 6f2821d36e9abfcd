/*
 * Serves IStockControlService from local storage by handing every call straight to a
 * StockControlRepository. The repository is created once in the constructor through the base
 * LocalService, so all calls on one instance share it. Results pass through unchanged.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.StockControl.Local.Data;
using Brinevex.Pos.StockControl.Models;
using Brinevex.Pos.StockControl.Services;
using Brinevex.Storage.Local.Services;
using System.Collections.Generic;

namespace Brinevex.Pos.StockControl.Local.Services
{
    internal class StockControlService : LocalService, IStockControlService
    {

        StockControlRepository repo;

        public StockControlService()
            : base()
        {
            repo = InitializeRepository<StockControlRepository>();
        }

        public StockControlRule GetByProductId(object productId)
        {
            return repo.GetRulesByProductId(productId);
        }

        public bool Save(StockControlRule rule)
        {
            return repo.Save(rule);
        }


        public IEnumerable<object> GetLowQuantityProductIdsFrom(IEnumerable<object> productIds)
        {
            return repo.GetLowQuantityProductIdsFrom(productIds);
        }
    }
}
