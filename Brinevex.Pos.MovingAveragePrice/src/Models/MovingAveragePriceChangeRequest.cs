/*
 * Bundles a document, product, update flag and price-change option; the recalculation view model
 * builds one per purchase document and passes it to the manager's Process.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.MovingAveragePrice.Models
{
    public class MovingAveragePriceChangeRequest
    {
        public Document Document { get; set; }

        public Product Product { get; set; }

        public bool UpdateCostPriceInDocuments { get; set; }

        public MovingAveragePriceChangeOption PriceChangeOption { get; set; }
    }
}
