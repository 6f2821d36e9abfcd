using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Tests.Storage;
using FastReport;
using Report = FastReport.Report;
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
        /// The products tab lists a product saved in a group under that group, and its search
        /// finds it.
        /// </summary>
        [Fact]
        public void ProductSavedInAGroupIsListedByTheProductsTabAndFoundByItsSearch()
        {
            using (var till = new Till())
            {
                var group = new ProductGroup { Name = "Bakery" };
                till.Products.Save(group);
                var bagel = till.Product("Bagel", 2m, 10m);
                bagel.Group = group;
                till.Products.Save(bagel);
                till.Product("Tea", 1m, 10m);

                var tab = new ProductsViewModel();
                tab.SelectedGroup = tab.GetProductGroupsViewModels().Single(x => x.Name == "Bakery");
                Assert.Equal("Bagel", tab.Items.Single().Name);

                tab.SearchText = "bag";
                Assert.Equal("Bagel", tab.Items.Single().Name);
            }
        }

        /// <summary>
        /// A product moved to the top of its group by the sorter and saved stays first when the
        /// sorter is opened again.
        /// </summary>
        [Fact]
        public void ProductMovedToTheTopBySorterKeepsItsPlaceAfterAReload()
        {
            using (var till = new Till())
            {
                var group = new ProductGroup { Name = "Bakery" };
                till.Products.Save(group);
                foreach (var name in new[] { "Bagel", "Bun", "Scone" })
                {
                    var product = till.Product(name, 2m, 10m);
                    product.Group = group;
                    till.Products.Save(product);
                }

                var sorter = OpenSorter("Bakery");
                sorter.SelectedItem = sorter.Items.Single(x => x.Name == "Scone");
                sorter.MoveToTop.Execute(null);
                sorter.Save();
                for (int i = 0; i < 100 && sorter.IsBusy; i++)
                {
                    Thread.Sleep(50);
                }

                Assert.Equal(new[] { "Scone", "Bagel", "Bun" }, OpenSorter("Bakery").Items.Select(x => x.Name));
            }
        }

        private static ProductsSorterViewModel OpenSorter(string group)
        {
            var sorter = new ProductsSorterViewModel();
            sorter.SelectedGroup = sorter.ProductGroups.Single().Groups.Cast<ProductGroupViewModel>().Single(x => x.Name == group);
            return sorter;
        }

        /// <summary>
        /// The price tags dialog's report of two products found by its search and chosen in it, in
        /// two copies each. Its view (ProductPriceTags, a WPF control) cannot be made here, so the
        /// test takes the steps of its GetReport: the dialog's products registered as the "Product"
        /// table of its CreateDataSet (their names only), then the template it opens, under the name
        /// the program opens it by; the dialog then lays out the page's first band, which prints a
        /// tag for each row of its data source, and the tag's objects.
        /// </summary>
        [Fact]
        public void PriceTagsOfTwoProductsInTwoCopiesMakeAReportWithATagForEachCopy()
        {
            using (var till = new Till())
            {
                till.Product("Tea", 2m, 10m);
                till.Product("Cake", 3m, 10m);
                var dialog = new ProductPriceTagsViewModel { NumberOfCopies = 2 };
                foreach (var name in new[] { "Tea", "Cake" })
                {
                    dialog.SearchText = name;
                    dialog.AddProduct(dialog.FilteredProducts.Single());
                }
                var products = new DataTable("Product");
                products.Columns.Add("Name");
                dialog.PrintProducts.ToList().ForEach(x => products.Rows.Add(x.Name));

                var fileName = ReportFileHelper.GetLocalFileName("ProductsPriceTags", TranslationService.IsRightToLeft);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Templates", TranslationService.IsRightToLeft ? "Rtl" : "Ltr", "ProductsPriceTags.frx"), fileName, true);
                try
                {
                    using (var report = new Report())
                    {
                        report.RegisterData(new DataSet { Tables = { products } }, "ProductsDataSet");
                        report.Load(fileName);

                        var tag = (DataBand)((ReportPage)report.Pages[0]).Bands[0];
                        Assert.Equal(new object[] { "Tea", "Tea", "Cake", "Cake" }, tag.DataSource.Table.Rows.Cast<DataRow>().Select(x => x["Name"]));
                        Assert.All(new[] { "TextCode", "TextPrice", "TextName" }, x => Assert.Same(tag, Assert.IsType<TextObject>(report.FindObject(x)).Parent));
                        Assert.Same(tag, Assert.IsType<FastReport.Barcode.BarcodeObject>(report.FindObject("Barcode1")).Parent);
                    }
                }
                finally
                {
                    File.Delete(fileName);
                }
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
