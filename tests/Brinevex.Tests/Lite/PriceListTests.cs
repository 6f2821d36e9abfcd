/*
 * Checks the Lite price list module from end to end. A list is saved with an item for a product
 * and tied to one customer, and the customer price list preprocessor then sets an order item's
 * price from it. The service is registered in BrinevexContainer, which this collection's tests
 * share, and cleared again in finally. It also checks that saving a list twice doesn't store its
 * items twice.
 */
using System.Collections.Generic;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists;
using Brinevex.Pos.PriceLists.Lite;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Persistence;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.PriceLists.Services.Impl;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    /// <summary>
    /// Runs with the other tests that use the shared till and container.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class PriceListTests
    {
        /// <summary>
        /// An item added to the order of a customer whose price list holds the product takes the
        /// list's price; the same product for a customer without a list keeps its own price.
        /// </summary>
        [Fact]
        public void CustomerWithAPriceListGetsItsPriceOnTheSaleItem()
        {
            using (var till = new Till())
            {
                var service = new PriceListService(LiteModule.Repository<IPriceListRepository>(typeof(PriceListDataModule), "Brinevex.Pos.PriceLists.Lite.Data.PriceListRepository", till.Db.File));
                BrinevexContainer.Register<IPriceListService>(service);
                try
                {
                    var tea = till.Product("Tea", 2m, 10m);
                    var customers = new CustomerService(till.Db.File);
                    var wholesale = new Customer { Name = "Wholesale buyer" };
                    customers.Save(wholesale);
                    var walkIn = new Customer { Name = "Walk-in" };
                    customers.Save(walkIn);

                    var list = new PriceList { Name = "Wholesale", Items = new List<PriceListItem>() };
                    service.Save(list);
                    // The item is saved apart from the list, against list.Id, which is read after
                    // the list's Save.
                    service.Save(new PriceListItem { Product = tea, Price = 1.5m }, list.Id);
                    service.SaveCustomerPriceList(wholesale, list);

                    var preprocessor = new CustomerPriceListPreprocessor();
                    var order = till.NewOrder();
                    order.Customer = wholesale;
                    var item = new OrderItem { Product = tea, Price = tea.Price, Quantity = 1 };
                    // The item starts at the product's own price of 2; Process is expected to
                    // change it to 1.5 only for the wholesale customer.
                    preprocessor.Process(order, item);
                    var other = till.NewOrder();
                    other.Customer = walkIn;
                    var otherItem = new OrderItem { Product = tea, Price = tea.Price, Quantity = 1 };
                    preprocessor.Process(other, otherItem);

                    Assert.Equal(1.5m, item.Price);
                    Assert.Equal(2m, otherItem.Price);

                    // A list saved a second time keeps one row of the item that its first save
                    // inserted.
                    var retail = new PriceList { Name = "Retail", Items = new List<PriceListItem> { new PriceListItem { Product = tea, Price = 1.8m } } };
                    service.Save(retail);
                    service.Save(retail);
                    // Two rows: the Wholesale item plus one Retail item, not two.
                    Assert.Equal(2, till.Query("SELECT Id FROM PriceListItem").Count);
                }
                finally
                {
                    // Registering null takes the service out again, so later tests in the
                    // collection don't see it.
                    BrinevexContainer.Register<IPriceListService>(null);
                }
            }
        }
    }
}
