/*
 * Stores each product's stock-control rule in the StockControl table and reports which products
 * have fallen to their low-stock warning level. The service layer calls these internal methods.
 * Reads map rows through one shared row mapper. Save either upserts a row keyed on ProductId or
 * deletes the row by the rule's Id.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.StockControl.Models;
using Brinevex.Pos.StockControl.Networking.Data.RowMappers;
using System.Collections.Generic;

namespace Brinevex.Pos.StockControl.Networking.Data
{
    public class StockControlRepository : EntityRepository<StockControlRule>
    {
        private static readonly string INSERT = $"INSERT INTO StockControl (ProductId, CustomerId, ReorderPoint, PreferredQuantity, IsLowStockWarningEnabled, LowStocKWarningQuantity) " +
            $"VALUES (@ProductId, @CustomerId, @ReorderPoint, @PreferredQuantity, @IsLowStockWarningEnabled, @LowStockWarningQuantity)";
        /// <summary>
        /// Matches on ProductId rather than Id, so Save can target a product's row without knowing
        /// its Id; the product column itself is never changed.
        /// </summary>
        private static readonly string UPDATE = $"UPDATE StockControl SET CustomerId = @CustomerId, ReorderPoint = @ReorderPoint, PreferredQuantity = @PreferredQuantity, " +
            $"IsLowStockWarningEnabled = @IsLowStockWarningEnabled, LowStockWarningQuantity = @LowStockWarningQuantity WHERE ProductId = @ProductId";
        private static readonly string SELECT = "SELECT Id, ProductId, CustomerId, ReorderPoint, PreferredQuantity, IsLowStockWarningEnabled, LowStockWarningQuantity FROM StockControl WHERE ProductId = @ProductId";
        private static readonly string DELETE = "DELETE FROM StockControl WHERE Id = @Id";
        /// <summary>
        /// Keeps only the given ids whose rule has warnings switched on and whose Stock quantity is
        /// at or below the warning quantity; for example, stock 3 with a threshold of 5 is
        /// returned, while stock 6 is not.
        /// </summary>
        private static readonly string SELECT_LOW_STOCK_LEVEL_PRODUCT_IDS = "SELECT C.ProductId FROM Stock S INNER JOIN StockControl C ON C.ProductId = S.ProductId WHERE C.ProductId IN (@ids) " +
            "AND C.IsLowStockWarningEnabled = 1 AND S.Quantity <= C.LowStockWarningQuantity";

        private static readonly StockControlRuleRowMapper mapper = new StockControlRuleRowMapper();

        internal StockControlRule GetRulesByProductId(object productId)
        {
            return Get(SELECT, QueryParameter.Single("ProductId", productId), mapper);
        }

        internal bool Save(StockControlRule rule)
        {
            // A rule that uses the default values needs no stored row, so its row is deleted
            // instead of written.
            if (!rule.AreDefaultValuesUsed)
            {
                QueryParameter[] parameters = new QueryParameter[]
                {
                    new QueryParameter("ProductId", rule.Product.Id),
                    new QueryParameter("CustomerId", rule.Supplier?.Id),
                    new QueryParameter("ReorderPoint", rule.ReorderPoint),
                    new QueryParameter("PreferredQuantity", rule.PreferredQuantity),
                    new QueryParameter("IsLowStockWarningEnabled", rule.IsLowStockWarningEnabled),
                    new QueryParameter("LowStockWarningQuantity", rule.LowStockWarningQuantity)
                };

                // Upsert: if the update reports zero rows, the product has no row yet, so the same
                // parameters are inserted.
                if (Execute(UPDATE, parameters) == 0)
                {
                    Execute(INSERT, parameters);
                }
            }
            else 
            {
                Execute(DELETE, QueryParameter.Single("Id", rule.Id));
            }

            return true;
        }

        internal IEnumerable<object> GetLowQuantityProductIdsFrom(IEnumerable<object> productIds)
        {
            return GetList<object>(SELECT_LOW_STOCK_LEVEL_PRODUCT_IDS, QueryParameter.Single("ids", productIds));
        }
    }
}
