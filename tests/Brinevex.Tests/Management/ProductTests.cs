using System.IO;
using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class ProductTests
    {
        [Fact]
        public void ProductSavedWithAGroupAndATaxIsFoundAgain()
        {
            using (var till = new Till())
            {
                var tax = new Tax { Name = "Reduced", Rate = 5m };
                till.Products.SaveTax(tax);
                var group = new ProductGroup { Name = "Bakery" };
                till.Products.Save(group);

                var editor = new EditProductViewModel { Product = new Product { Name = "Bagel", Price = 2m } };
                editor.ProductGroup = new ProductGroupViewModel(group);
                editor.ProductTaxes.Clear();
                editor.ProductTaxes.Add(new EditProductViewModel.TaxItem(tax));
                Assert.True(editor.Save());

                var found = till.Products.GetProduct(editor.Product.Id);
                Assert.Equal("Bagel", found.Name);
                Assert.Equal(group.Id.ToString(), found.Group.Id.ToString());
                Assert.Equal("Reduced", found.Taxes.Single().Name);
            }
        }

        /// <summary>
        /// The CSV import maps the file's columns by name, previews the rows and they are imported; a row
        /// whose price is no number is reported (CSVFileException) and nothing is read.
        /// </summary>
        [Fact]
        public void CsvFileImportMakesItsProductsAndABadRowIsReported()
        {
            using (var till = new Till())
            {
                var file = Path.Combine(till.Db.Folder, "products.csv");
                File.WriteAllText(file, "Name,SKU,Price,Tax\nTea,T-1,2.5,25\nCoffee,C-1,3,25\n");

                var import = new AdvancedImportViewModel { FileName = file };
                import.Preview.Execute(null);
                Assert.True(import.IsValidated);
                Assert.Equal(new[] { "Tea", "Coffee" }, import.Products.Select(x => x.Name));

                // The import command's own check shows a WPF dialog on failure, so the previewed
                // products go to the service its worker calls.
                till.Products.Import(import.Products);
                var coffee = till.Products.GetProducts().Single(x => x.Name == "Coffee");
                Assert.Equal(3m, coffee.Price);
                Assert.Equal(25m, till.Products.GetProduct(coffee.Id).Taxes.Single().Rate);

                File.WriteAllText(file, "Name,Price\nScone,cheap\n");
                var bad = new AdvancedImportViewModel { FileName = file };
                bad.Preview.Execute(null);
                Assert.False(bad.IsValidated);
                Assert.NotNull(bad.ErrorMessage);
            }
        }
    }
}
