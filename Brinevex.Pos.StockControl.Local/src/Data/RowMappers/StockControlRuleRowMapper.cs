/*
 * Builds a StockControlRule from one SQLite result row by reading its columns by position: id,
 * product id, supplier id, reorder point, preferred quantity, warning flag and warning quantity,
 * in the order the repository's SELECT returns them.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.StockControl.Models;
using System.Data;
using System.Data.SQLite;

namespace Brinevex.Pos.StockControl.Local.Data.RowMappers
{
    public class StockControlRuleRowMapper : IRowMapper<StockControlRule>
    {
        public StockControlRule Map(SQLiteDataReader record)
        {
            return new StockControlRule
            {
                Id = record.GetValue(0),
                Product = new Product { Id = record.GetValue(1) },
                Supplier = record.IsDBNull(2) ? null : new Customer { Id = record.GetValue(2) },
                ReorderPoint = record.GetDecimalOrZero(3),
                PreferredQuantity = record.GetDecimalOrZero(4),
                IsLowStockWarningEnabled = record.GetBoolean(5),
                LowStockWarningQuantity = record.GetDecimalOrZero(6)
            };
        }
    }
}
