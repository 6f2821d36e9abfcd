using System;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// A voided order item as stored in the PosVoid table; its property names are the table's
    /// column names.
    /// </summary>
    public class PosVoid
    {
        public string OrderNumber { get; set; }
        public object UserId { get; set; }
        public string UserName { get; set; }
        public object ProductId { get; set; }
        public string ProductName { get; set; }
        public int RoundNumber { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
        public decimal Total { get; set; }
        public bool IsConfirmed { get; set; }
        public object VoidedBy { get; set; }
        public string VoidedByName { get; set; }
        public string Bundle { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateVoided { get; set; }
    }
}
