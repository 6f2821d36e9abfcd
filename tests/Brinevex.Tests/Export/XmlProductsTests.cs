/*
 * Round-trips products through the XML import. One till gets nested groups, a product with a
 * barcode and one without a group. The file the export writes is built by hand with the library
 * serializer, then imported into a new till through the import screen's view model. Describe turns
 * each till's products into sorted text lines, so the two sets can be compared. A file that does
 * not hold products must give exactly one error and leave the products unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brinevex.Common.Text;
using Brinevex.Export.ViewModels;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Export
{
    [Collection(TillCollection.Name)]
    public class XmlProductsTests
    {
        /// <summary>
        /// Runs the import screen's Import command on the file and waits until it ends; returns the
        /// error notifications it showed.
        /// </summary>
        private static List<string> Import(string file)
        {
            var errors = new List<string>();
            // Only the message text is kept, so the caller can count and read the errors.
            Action<Notification> shown = x => errors.Add(x.Message);
            EventAggregator.Instance.GetEvent<NotificationEvent>().Subscribe(shown);
            try
            {
                var viewModel = new XmlImportViewModel { FileName = file };
                viewModel.Import.Execute(null);
                // Waits up to 10 seconds and stops early when the import completes or an error is
                // shown.
                for (int wait = 0; wait < 100 && (viewModel.IsBusy || viewModel.Import == null) && !viewModel.IsImportCompleted && errors.Count == 0; wait++)
                {
                    Thread.Sleep(100);
                }
                // Fails when the import is still busy after the wait with neither a completion nor
                // an error.
                Assert.False(viewModel.IsBusy && errors.Count == 0 && !viewModel.IsImportCompleted);
                return errors;
            }
            finally
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Unsubscribe(shown);
            }
        }

        /// <summary>
        /// One line per product: the group's name, then "/name price barcodes taxes". The group is
        /// reloaded by Id to get its name. For example, "/Bread 1.2  5" has no group and no
        /// barcodes. Sorting makes the storage order irrelevant.
        /// </summary>
        private static IEnumerable<string> Describe(Till till) => till.Products.GetProducts()
            .Select(x => $"{(x.Group == null ? null : till.Products.GetProductGroup(x.Group.Id).Name)}/{x.Name} {x.Price} {string.Join("|", x.Barcodes.Select(b => b.Value))} {string.Join("|", x.Taxes.Select(t => t.Rate))}")
            .OrderBy(x => x);

        [Fact]
        public void ProductsExportedToXmlAreImportedAgainAsTheSameProductsAndAnotherFileIsRefused()
        {
            // A fresh temporary folder, deleted with its files in finally.
            var folder = Directory.CreateTempSubdirectory("export").FullName;
            var file = Path.Combine(folder, "products.xml");
            List<string> exported;
            try
            {
                using (var till = new Till())
                {
                    var drinks = new ProductGroup { Name = "Drinks" };
                    till.Products.Save(drinks);
                    // A nested group. Describe shows only the direct group, so the tea reads as
                    // "Hot/Tea".
                    var hot = new ProductGroup { Name = "Hot", Group = drinks };
                    till.Products.Save(hot);
                    var tea = till.Product("Tea", 2.5m, 10);
                    tea.Group = hot;
                    tea.Barcodes.Add(new Barcode { Value = "3850001" });
                    till.Products.Save(tea);
                    till.Product("Bread", 1.2m, 5);
                    exported = Describe(till).ToList();

                    // The file that XmlProductsExport writes once its save dialog (WPF) is confirmed:
                    // the groups holding their products, the products without a group at the root.
                    var root = new ProductGroup { Items = till.Products.GetProductGroups().Cast<PosItem>().ToList() };
                    // Indexes every group, nested ones included, by Id. This runs before products
                    // are added, because the Cast to ProductGroup would fail once items hold
                    // products.
                    var groups = root.Items.Cast<ProductGroup>().Flatten(x => x.Items.Cast<ProductGroup>()).ToDictionary(x => x.Id);
                    foreach (var product in till.Products.GetProducts())
                    {
                        (product.Group != null ? groups[product.Group.Id] : root).Items.Add(product);
                    }
                    Serializer.ToFile(file, root, new[] { typeof(Product) });
                }

                // A second Till receives the import, so the comparison shows the products came
                // from the file.
                using (var till = new Till())
                {
                    Assert.Empty(Import(file));
                    // Pins the exported lines to known values, so both sides of the comparison
                    // cannot be wrong in the same way.
                    Assert.Equal(new[] { "/Bread 1.2  5", "Hot/Tea 2.5 3850001 10" }, exported);
                    Assert.Equal(exported, Describe(till));

                    var other = Path.Combine(folder, "customers.xml");
                    File.WriteAllText(other, "<Customers><Customer Name=\"Ana\" /></Customers>");
                    // Exactly one error is shown, and the next line shows no product was added or
                    // changed.
                    Assert.Single(Import(other));
                    Assert.Equal(exported, Describe(till));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
