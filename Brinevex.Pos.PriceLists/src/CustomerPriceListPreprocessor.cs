using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Services;

namespace Brinevex.Pos.PriceLists
{
    /// <summary>
    /// An item added to the order of a customer with a price list takes that list's price of the
    /// product; with no list, or no price of the product on it, the item keeps its price.
    /// </summary>
    public class CustomerPriceListPreprocessor : IOrderItemPreprocessor
    {
        public void Initialize()
        {
        }

        public void Process(Order order, OrderItem item)
        {
            var service = BrinevexContainer.Resolve<IPriceListService>();

            if (service == null || order?.Customer?.Id == null || item.Product == null)
            {
                return;
            }

            var price = service.GetProductPriceForCustomer(order.Customer.Id, item.Product.Id);

            if (price != null)
            {
                item.Price = price.Price;
            }
        }
    }
}
