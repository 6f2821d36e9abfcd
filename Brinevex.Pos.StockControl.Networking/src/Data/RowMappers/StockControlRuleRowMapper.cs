/*
 * Turns one row of the StockControl query into a StockControlRule, reading each column by position
 * rather than by name.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.StockControl.Models;
using System;
using System.Data;

namespace Brinevex.Pos.StockControl.Networking.Data.RowMappers
{
    /// <summary>
    /// Holds no fields, so a single instance can serve every call.
    /// </summary>
    public class StockControlRuleRowMapper : IRowMapper<StockControlRule>
    {
        /// <summary>
        /// Column positions must match the SELECT order: Id, ProductId, CustomerId, ReorderPoint,
        /// PreferredQuantity, IsLowStockWarningEnabled, LowStockWarningQuantity.
        /// </summary>
        public StockControlRule Map(IDataRecord record)
        {
            // Product and Supplier get only their Id set; a database null in column 2 leaves
            // Supplier null, while the three quantity columns go through Convert.ToDecimal.
            var rule = new StockControlRule
            {
                Id = record.GetValue(0),
                Product = new Product { Id = record.GetValue(1) },
                Supplier = !record.IsDBNull(2) ? new Customer { Id = record.GetValue(2) } : null,
                ReorderPoint = Convert.ToDecimal(record.GetValue(3)),
                PreferredQuantity = Convert.ToDecimal(record.GetValue(4)),
                IsLowStockWarningEnabled = record.GetBoolean(5),
                LowStockWarningQuantity = Convert.ToDecimal(record.GetValue(6))
            };

            return rule;
        }
    }
}
