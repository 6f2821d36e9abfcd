/*
 * Checks that, with the moving average price switched on, saving purchase documents recomputes a
 * product's cost. The test registers the stock and moving-average services in the shared
 * container, initializes the module and enables the service. The Purchase helper then saves
 * purchases through the document editor view model, and the test reads costs back from the
 * products and from the service. The finally block removes the module's handler and both
 * registrations, so later tests in the collection start clean.
 */
using System;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.MovingAveragePrice;
using Brinevex.Pos.MovingAveragePrice.Lite.Services;
using Brinevex.Pos.StockControl.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because BrinevexContainer
    /// and EventAggregator.Instance are shared statics.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class MovingAveragePriceTests
    {
        /// <summary>
        /// With the moving average price on, a saved purchase sets the product's cost to the
        /// average of the stock before it at the earlier cost and the units bought: 10 at 10, then
        /// 10 more at 15, give 12.5; the sale price keeps the markup. Two lines of one product in a
        /// purchase count at the price weighted by their quantities.
        /// </summary>
        [Fact]
        public void PurchaseAtANewCostMovesTheAverageCostPrice()
        {
            using (var till = new Till())
            {
                BrinevexContainer.Register<IStockService>(new StockService(till.Db.File));
                var service = new MovingAveragePriceService(till.Db.File);
                BrinevexContainer.Register<IMovingAveragePriceService>(service);
                service.IsMovingAveragePriceEnabled = true;
                var module = new MovingAveragePriceModule();
                module.Initialize();
                // Binds the module's OnDocumentSaved by name to this instance so the finally block
                // can unsubscribe it from DocumentSavedEvent.
                var handler = (Action<DocumentPayload>)Delegate.CreateDelegate(typeof(Action<DocumentPayload>), module, "OnDocumentSaved");
                try
                {
                    var oil = till.Product("Oil", 20m, 0m);
                    // Stock dates two minutes and one minute back keep both purchases before
                    // DateTime.Now, which GetProductCostPriceBefore reads below.
                    Purchase(till, oil, 10, 10m, DateTime.Now.AddMinutes(-2));
                    Assert.Equal(10m, till.Products.GetProduct(oil.Id).Cost);

                    Purchase(till, till.Products.GetProduct(oil.Id), 10, 15m, DateTime.Now.AddMinutes(-1));
                    var product = till.Products.GetProduct(oil.Id);
                    Assert.Equal(12.5m, product.Cost);
                    Assert.Equal(12.5m, service.GetProductCostPriceBefore(DateTime.Now, oil.Id));

                    // Two lines of one product cost 2 x 10 + 6 x 14 = 104 for 8, so 13 a piece.
                    var salt = till.Product("Salt", 20m, 0m);
                    // Salt is a new product with no earlier stock, so only its two lines count: (2
                    // × 10 + 6 × 14) / 8 = 13.
                    Purchase(till, salt, 2, 10m, DateTime.Now.AddMinutes(-1), (6m, 14m));
                    Assert.Equal(13m, till.Products.GetProduct(salt.Id).Cost);
                }
                finally
                {
                    EventAggregator.Instance.GetEvent<DocumentSavedEvent>().Unsubscribe(handler);
                    // Registering null clears the services so other tests don't pick up this
                    // till's database.
                    BrinevexContainer.Register<IMovingAveragePriceService>(null);
                    BrinevexContainer.Register<IStockService>(null);
                }
            }
        }

        /// <summary>
        /// Each entry of moreLines adds another line of the same product, so a single purchase can
        /// hold several prices.
        /// </summary>
        private static void Purchase(Till till, Product product, decimal quantity, decimal cost, DateTime stockDate, params (decimal Quantity, decimal Cost)[] moreLines)
        {
            var type = till.Documents.GetDocumentTypes().Single(x => x.Code == "PUR");
            var editor = new DocumentViewModel { Document = new Document { DocumentType = type, Date = DateTime.Today, DueDate = DateTime.Today, StockDate = stockDate, User = till.User, Warehouse = type.Warehouse, PaidStatus = PaidStatus.NotPaid } };
            var line = editor.CreateItem(product);
            line.Quantity = quantity;
            line.Price = cost;
            editor.AddItem(line);
            foreach (var more in moreLines)
            {
                var moreLine = editor.CreateItem(product);
                moreLine.Quantity = more.Quantity;
                moreLine.Price = more.Cost;
                editor.AddItem(moreLine);
            }
            // Save must succeed here, or the cost asserts would fail for an unrelated reason.
            Assert.True(editor.Save());
        }
    }
}
