/*
 * Stores and queries per-product stock-control rules in the StockControl SQLite table. Rules are
 * looked up by product id and turned into objects by the shared row mapper. Saving either upserts
 * the row for the product, trying UPDATE first and INSERT only when nothing changed, or deletes
 * the row when the rule reports it uses default values. A separate query joins Stock to
 * StockControl to find which of a given set of products sit at or below their warning quantity.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.StockControl.Local.Data.RowMappers;
using Brinevex.Pos.StockControl.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Brinevex.Pos.StockControl.Local.Data
{
    public class StockControlRepository : DataRepository<StockControlRule>
    {
        /// <summary>
        /// The CustomerId column holds the id of the rule's Supplier.
        /// </summary>
        static readonly string INSERT = @"INSERT INTO StockControl (ProductId, CustomerId, ReorderPoint, PreferredQuantity, IsLowStockWarningEnabled, LowStocKWarningQuantity)
                VALUES (:ProductId, :CustomerId, :ReorderPoint, :PreferredQuantity, :IsLowStockWarningEnabled, :LowStockWarningQuantity)";

        /// <summary>
        /// Matched on ProductId rather than Id, so the row is found from the product alone.
        /// </summary>
        static readonly string UPDATE = @"UPDATE StockControl SET CustomerId = :CustomerId, ReorderPoint = :ReorderPoint, PreferredQuantity = :PreferredQuantity,
            IsLowStockWarningEnabled = :IsLowStockWarningEnabled, LowStockWarningQuantity = :LowStockWarningQuantity WHERE ProductId = :ProductId";

        /// <summary>
        /// Column order must stay in step with the positional reads in StockControlRuleRowMapper.
        /// </summary>
        static readonly string SELECT = @"SELECT Id, ProductId, CustomerId, ReorderPoint, PreferredQuantity, IsLowStockWarningEnabled, LowStockWarningQuantity FROM StockControl WHERE ProductId = :ProductId";

        static readonly string DELETE = @"DELETE FROM StockControl WHERE Id = :Id";

        /// <summary>
        /// Inner join drops products that have no Stock row; the comparison is inclusive, so
        /// quantity 5 with warning quantity 5 is reported, as is 3 with 5, but 6 with 5 is not.
        /// </summary>
        static readonly string SELECT_LOW_STOCK_LEVEL_PRODUCT_IDS = @"SELECT C.ProductId FROM Stock S
                                    INNER JOIN StockControl C ON C.ProductId = S.ProductId
                                    WHERE C.ProductId IN (:ids) AND C.IsLowStockWarningEnabled = 1 AND S.Quantity <= C.LowStockWarningQuantity";

        static readonly StockControlRuleRowMapper mapper = new StockControlRuleRowMapper();

        internal StockControlRule GetRulesByProductId(object productId)
        {
            return Get<StockControlRule>(SELECT, SQLiteQueryParameter.Single("ProductId", productId), mapper);
        }

        /// <summary>
        /// Always returns true, whichever branch runs and whatever the row counts are.
        /// </summary>
        internal bool Save(StockControlRule rule)
        {
            if (!rule.AreDefaultValuesUsed)
            {
                var parameters = new[] {
                    new SQLiteQueryParameter("ProductId", rule.Product.Id),
                    new SQLiteQueryParameter("CustomerId", rule.Supplier?.Id),
                    new SQLiteQueryParameter("ReorderPoint", rule.ReorderPoint),
                    new SQLiteQueryParameter("PreferredQuantity", rule.PreferredQuantity),
                    new SQLiteQueryParameter("IsLowStockWarningEnabled", rule.IsLowStockWarningEnabled),
                    new SQLiteQueryParameter("LowStockWarningQuantity", rule.LowStockWarningQuantity) };

                // A result of zero is taken to mean no row exists yet for this product, so the
                // same parameters are reused for the insert.
                if (Execute(UPDATE, parameters) == 0)
                {
                    Execute(INSERT, parameters);
                }
            }
            else
            {
                // Deletion is keyed on the rule's own Id, not on its product.
                Execute(DELETE, SQLiteQueryParameter.Single("Id", rule.Id));
            }

            return true;
        }

        /// <summary>
        /// Returns only ids from the given list whose warning is enabled and whose stock has
        /// dropped to the threshold.
        /// </summary>
        internal IEnumerable<object> GetLowQuantityProductIdsFrom(IEnumerable<object> productIds)
        {
            return GetList<object>(SELECT_LOW_STOCK_LEVEL_PRODUCT_IDS, SQLiteQueryParameter.Single("ids", productIds));
        }
    }
}
