using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.StockControl.Models
{
    /// <summary>
    /// Reorder and low stock warning rule of a product; a rule that uses the default values is not
    /// stored.
    /// </summary>
    public class StockControlRule
    {
        public object Id { get; set; }

        public Product Product { get; set; }

        public Customer Supplier { get; set; }

        public decimal ReorderPoint { get; set; }

        public decimal PreferredQuantity { get; set; }

        public bool IsLowStockWarningEnabled { get; set; }

        public decimal LowStockWarningQuantity { get; set; }

        public bool AreDefaultValuesUsed { get; set; }
    }
}
