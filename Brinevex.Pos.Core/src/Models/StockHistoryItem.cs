namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A stock movement of a product, made by a document.
    /// </summary>
    public class StockHistoryItem
    {
        public Document Document { get; set; }
    }
}
