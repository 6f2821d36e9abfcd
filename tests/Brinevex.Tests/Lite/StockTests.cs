using System;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Stock.ViewModels;
using Brinevex.Pos.StockControl.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    [Collection(TillCollection.Name)]
    public class StockTests
    {
        /// <summary>
        /// The Lite stock control module's stock service behind the document workflow's stock task:
        /// a purchase saved in the back office raises the stock, a sale paid at the till lowers it,
        /// and both are in the product's stock history on their stock dates.
        /// </summary>
        [Fact]
        public void PurchaseRaisesAndSaleLowersStockWithTheirHistory()
        {
            using (var till = new Till())
            {
                var stock = new StockService(till.Db.File);
                BrinevexContainer.Register<IStockService>(stock);
                try
                {
                    var tea = till.Product("Tea", 2m, 10m);
                    var purchase = Save(new DocumentViewModel(), till, "PUR", tea, 10);
                    var type = purchase.Document.DocumentType;
                    Assert.Equal(10m, stock.GetStockQuantity(tea.Id, 1));

                    var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
                    till.Documents.SavePaymentType(cash);
                    var order = till.NewOrder();
                    till.Add(order, tea, 3);
                    var sale = till.Pay(order, new Payment(cash, 6m));

                    Assert.Equal(7m, stock.GetStockQuantity(tea.Id, 1));
                    Assert.Equal(10m, stock.GetStockQuantity(tea.Id, 1, sale.StockDate));
                    var history = stock.GetStockHistory(tea, type.Warehouse, DateTime.Today, DateTime.Today.AddDays(1)).Select(x => x.Document.Id.ToString());
                    Assert.Equal(new[] { purchase.Document.Id.ToString(), sale.Id.ToString() }, history);
                    Assert.Equal(7m, stock.GetStockItems(new StockFilter { Name = "Tea" }).Single().Quantity);
                }
                finally
                {
                    BrinevexContainer.Register<IStockService>(null);
                }
            }
        }

        /// <summary>
        /// A stock count from the documents tab (its editor's view model) sets the stock to the
        /// counted quantity.
        /// </summary>
        [Fact]
        public void StockCountSetsTheStockToTheCountedQuantity()
        {
            using (var till = new Till())
            {
                var stock = new StockService(till.Db.File);
                BrinevexContainer.Register<IStockService>(stock);
                try
                {
                    var tea = till.Product("Tea", 2m, 10m);
                    Save(new DocumentViewModel(), till, "PUR", tea, 40);
                    Save(new LossAndDamageDocumentViewModel(), till, "CNT", tea, 38);

                    Assert.Equal(38m, stock.GetStockQuantity(tea.Id, 1));
                }
                finally
                {
                    BrinevexContainer.Register<IStockService>(null);
                }
            }
        }

        /// <summary>
        /// A line taken out of a saved stock count gives its product back the stock it had before
        /// the count (the update workflow without its stock date check, a WPF step).
        /// </summary>
        [Fact]
        public void LineRemovedFromASavedStockCountRestoresTheStockBeforeTheCount()
        {
            using (var till = new Till())
            {
                var stock = new StockService(till.Db.File);
                BrinevexContainer.Register<IStockService>(stock);
                try
                {
                    till.Replace("Brinevex.Pos.Document.Update", ("Documents.ValidateStockDateTask", typeof(FirstTransitionStep)));
                    var tea = till.Product("Tea", 2m, 10m);
                    var coffee = till.Product("Coffee", 3m, 10m);
                    Save(new DocumentViewModel(), till, "PUR", tea, 40);
                    Save(new DocumentViewModel(), till, "PUR", coffee, 10);
                    var count = Save(new LossAndDamageDocumentViewModel(), till, "CNT", tea, 38);
                    var line = count.CreateItem(coffee);
                    line.Quantity = 9;
                    count.AddItem(line);
                    Assert.True(count.Save());
                    Assert.Equal(9m, stock.GetStockQuantity(coffee.Id, 1));

                    count.Document = till.Documents.GetDocument(count.Document.Id);
                    count.RemoveItem(count.Document.Items.Single(x => x.Product.Id.Equals(coffee.Id)));
                    Assert.True(count.Save());

                    Assert.Equal(10m, stock.GetStockQuantity(coffee.Id, 1));
                    Assert.Equal(38m, stock.GetStockQuantity(tea.Id, 1));
                }
                finally
                {
                    BrinevexContainer.Register<IStockService>(null);
                }
            }
        }

        /// <summary>
        /// The stock screen's search, typed before any group's stock has been loaded, lists the
        /// matching products.
        /// </summary>
        [Fact]
        public void SearchTypedBeforeTheStockListLoadsListsTheMatches()
        {
            using (var till = new Till())
            {
                BrinevexContainer.Register<IStockService>(new StockService(till.Db.File));
                try
                {
                    till.Product("Tea", 2m, 10m);
                    till.Product("Cake", 3m, 10m);

                    var screen = new StockViewModel { ProductSearchType = ProductSearchType.Name };
                    screen.SearchText = "Tea";

                    Assert.Equal(new[] { "Tea" }, screen.Items.Select(x => x.Product.Name));
                }
                finally
                {
                    BrinevexContainer.Register<IStockService>(null);
                }
            }
        }

        /// <summary>
        /// Saves a document of the type with the code through its editor's view model, with one line
        /// of the product; a purchase's stock date is a minute back, so that what follows comes after.
        /// </summary>
        private static DocumentViewModel Save(DocumentViewModel editor, Till till, string code, Product product, decimal quantity)
        {
            var type = till.Documents.GetDocumentTypes().Single(x => x.Code == code);
            editor.Document = new Document { DocumentType = type, Date = DateTime.Today, DueDate = DateTime.Today, StockDate = DateTime.Now.AddMinutes(code == "PUR" ? -1 : 0), User = till.User, Warehouse = type.Warehouse, PaidStatus = PaidStatus.NotPaid };
            var line = editor.CreateItem(product);
            line.Quantity = quantity;
            editor.AddItem(line);
            Assert.True(editor.Save());

            return editor;
        }
    }
}
