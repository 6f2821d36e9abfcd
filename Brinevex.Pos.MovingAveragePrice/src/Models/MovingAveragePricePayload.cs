/*
 * Carries a document, product, price, quantity, cost price and price-change option as the single
 * argument of UpdateProductAndDocumentFor; it only holds data and validates nothing.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.MovingAveragePrice.Models
{
    public class MovingAveragePricePayload
    {
        public Document Document { get; set; }
        public Product Product { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public decimal CostPrice { get; set; }
        public MovingAveragePriceChangeOption PriceChangeOption { get; set; }
    }
}
