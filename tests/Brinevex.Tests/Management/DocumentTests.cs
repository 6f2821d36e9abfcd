using System;
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Documents;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class DocumentTests
    {
        private static DocumentViewModel NewDocument(Till till, string typeCode)
        {
            var type = till.Documents.GetDocumentTypes().Single(x => x.Code == typeCode);

            return new DocumentViewModel
            {
                Document = new Document { DocumentType = type, Date = DateTime.Today, DueDate = DateTime.Today, StockDate = DateTime.Now, User = till.User, Warehouse = type.Warehouse, PaidStatus = PaidStatus.NotPaid }
            };
        }

        /// <summary>
        /// A purchase document offers a customer made as the customers tab's New makes it; with
        /// two items it is saved through the document workflow, keeps the number it showed, and
        /// is deleted again through the delete workflow (the stock date check, a WPF step, left
        /// out).
        /// </summary>
        [Fact]
        public void PurchaseWithTwoItemsIsSavedAndDeletedAgain()
        {
            using (var till = new Till())
            {
                Till.Chain("Brinevex.Pos.Document.Delete", "Documents.ValidateDocumentDeleteTask", "Documents.DeleteDocument", "Documents.UpdateStockQuantitiesTask");
                Singleton<CustomerFacade>.Instance.Save(new Customer { Name = "Walk-in Deli" });
                var editor = NewDocument(till, "PUR");
                var number = editor.Document.Number;
                Assert.Contains(editor.Customers, x => x.Name == "Walk-in Deli");

                editor.AddItem(editor.CreateItem(till.Product("Flour", 2m, 10m)));
                var sugar = editor.CreateItem(till.Product("Sugar", 3m, 10m));
                sugar.Quantity = 4;
                editor.AddItem(sugar);
                Assert.True(editor.HasChanges);
                Assert.True(editor.Save());
                Assert.False(editor.HasChanges);

                var saved = till.Documents.GetDocument(editor.Document.Id);
                Assert.Equal(number, saved.Number);
                Assert.Equal(new[] { 1m, 4m }, saved.Items.Select(x => x.Quantity).OrderBy(x => x));

                bool? deleted = null;
                saved.Delete((sender, e) => deleted = !e.Cancel);

                Assert.True(deleted);
                Assert.Null(till.Documents.GetDocument(saved.Id));
            }
        }

        /// <summary>
        /// A purchase at another cost gives the product that cost (before tax); with the
        /// documents' default settings the sale price stays and the markup follows.
        /// </summary>
        [Fact]
        public void PurchaseAtAnotherCostChangesTheProductsCostAndMarkup()
        {
            using (var till = new Till())
            {
                var editor = NewDocument(till, "PUR");
                var item = editor.CreateItem(till.Product("Oil", 20m, 10m));
                item.Price = 11m;
                editor.AddItem(item);
                Assert.True(editor.Save());

                var changed = editor.GetChangedCostPrices();
                Assert.Equal(10m, changed.Single().Cost);

                editor.ChangeCostPrices(changed);

                var oil = till.Products.GetProduct(item.Product.Id);
                Assert.Equal(10m, oil.Cost);
                Assert.Equal(20m, oil.Price);
                Assert.Equal(100m, oil.Markup);
            }
        }

        /// <summary>
        /// A new document shows the next number of its type; saving one moves that type on, and
        /// another type counts on its own.
        /// </summary>
        [Fact]
        public void NewDocumentShowsTheNextNumberOfItsType()
        {
            using (var till = new Till())
            {
                var first = NewDocument(till, "PUR");
                Assert.Equal(first.Document.Number, NewDocument(till, "PUR").Document.Number);

                first.AddItem(first.CreateItem(till.Product("Salt", 1m, 10m)));
                Assert.True(first.Save());

                var second = NewDocument(till, "PUR").Document.Number;
                Assert.NotEqual(first.Document.Number, second);
                Assert.Equal(first.Document.Number, NewDocument(till, "CNT").Document.Number.Replace("CNT", "PUR"));
            }
        }
    }
}
