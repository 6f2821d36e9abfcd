using System.Linq;
using Brinevex.Pos.Facade;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class NamedOrderTests
    {
        /// <summary>
        /// What NamedOrderButtonBarPlugin does once OrderNameView hands on the name: the facade
        /// renames the open order, which is then saved again and found by its name.
        /// </summary>
        [Fact]
        public void NamedOrderKeepsItsNameWhenSavedAgain()
        {
            using (var till = new Till())
            {
                var order = till.NewOrder();
                till.Add(order, till.Product("Tea", 2m, 10), 1);
                till.SaveOrder(order);

                OrderFacade.Instance.ChangeOrderName(order, "Table by the window");
                till.Add(order, till.Product("Cake", 3m, 10), 1);
                till.SaveOrder(order);

                var stored = OrderFacade.Instance.GetOrder("Table by the window", till.User.Id);
                Assert.Equal(order.Id, stored.Id);
                Assert.Equal(new[] { "Tea", "Cake" }, stored.Select(x => x.Product.Name));
            }
        }
    }
}
