/*
 * Pairs a product id with its maximum retail price.
 */
namespace Brinevex.Pos.Mrp.Models
{
    public class ProductMaximumRetailPrice
    {
        public object ProductId { get; set; }

        public decimal MaximumRetailPrice { get; set; }
    }
}
