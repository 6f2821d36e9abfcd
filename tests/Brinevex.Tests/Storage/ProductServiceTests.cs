/*
 * Checks ProductService on a fresh Lite database in each test. A product saved with a group, a tax
 * and a barcode must be found by barcode and by name, take a new price, and then be removed
 * together with its barcode. Saving the product again must replace its barcodes and taxes rather
 * than add to them. Deleting a group must take its subgroups with it, and a product on a stored
 * document cannot be deleted.
 */
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    public class ProductServiceTests
    {
        [Fact]
        public void SavedProductIsFoundByBarcodeAndNameTakesANewPriceAndIsDeleted()
        {
            using (var db = new LiteDatabase())
            {
                var service = new ProductService(db.File);
                var tax = new Tax { Name = "VAT", Code = "A", Rate = 20 };
                var group = new ProductGroup { Name = "Drinks" };
                // The tax and the group are saved first, so the product can refer to stored rows
                // and read them back.
                service.SaveTax(tax);
                service.Save(group);

                var product = new Product { Name = "Cola", Code = "100", Price = 2.5m, Group = group, Taxes = new TaxList(new[] { tax }) };
                product.Barcodes.Add(new Barcode("3800001"));
                service.Save(product);

                Assert.Equal(product.Id, service.GetProductIdByBarcode("3800001"));
                // IsMatch finds Cola from the lower-case text "cola". The product read back
                // carries its stored group and its 20 % tax.
                var found = service.GetProducts().Single(x => x.IsMatch("cola", ProductSearchType.Name));
                Assert.Equal(group.Id, found.Group.Id);
                Assert.Equal(20m, found.Taxes.Single().Rate);
                // The first product saved gets PLU 1. After the code "100", the next code offered
                // is "101".
                Assert.Equal(1, found.PLU);
                Assert.Equal("101", service.GetNextCode());

                found.Price = 3m;
                // Only the price is changed, on the copy read back. UpdatePricesAndMarkup must
                // store it, so that a fresh GetProduct returns 3.
                service.UpdatePricesAndMarkup(found);
                Assert.Equal(3m, service.GetProduct(product.Id).Price);

                service.Delete(found);
                Assert.Null(service.GetProduct(product.Id));
                // Delete also removes the barcode, so the lookup by barcode returns null.
                Assert.Null(service.GetProductIdByBarcode("3800001"));
            }
        }

        [Fact]
        public void UpdateReplacesBarcodesAndTaxes()
        {
            using (var db = new LiteDatabase())
            {
                var service = new ProductService(db.File);
                var vat = new Tax { Name = "VAT", Rate = 20 };
                var reduced = new Tax { Name = "Reduced", Rate = 5 };
                service.SaveTax(vat);
                service.SaveTax(reduced);
                var product = new Product { Name = "Tea", Taxes = new TaxList(new[] { vat }) };
                product.Barcodes.Add(new Barcode("111"));
                service.Save(product);

                product.Barcodes = new() { new Barcode("222") };
                product.Taxes = new TaxList(new[] { reduced });
                service.Save(product);

                var stored = service.GetProduct(product.Id);
                Assert.Equal("222", stored.Barcodes.Single().Value);
                Assert.Equal("Reduced", stored.Taxes.Single().Name);
                // The old barcode no longer resolves. A second Save therefore replaces the barcode
                // rows and tax links instead of adding to them.
                Assert.Null(service.GetProductIdByBarcode("111"));
            }
        }

        [Fact]
        public void DeletingAGroupDeletesItsSubgroups()
        {
            using (var db = new LiteDatabase())
            {
                var service = new ProductService(db.File);
                var drinks = new ProductGroup { Name = "Drinks" };
                var juices = new ProductGroup { Name = "Juices", Group = drinks };
                service.Save(drinks);
                service.Save(juices);

                // Only the parent group is deleted, yet the Juices subgroup must go with it,
                // leaving no groups.
                service.Delete(drinks);

                Assert.Null(service.GetProductGroup(juices.Id));
                Assert.Empty(service.GetProductGroups());
            }
        }

        [Fact]
        public void ProductOnADocumentCannotBeDeleted()
        {
            using (var db = new LiteDatabase())
            {
                var service = new ProductService(db.File);
                var product = new Product { Name = "Water", Price = 1m };
                service.Save(product);
                new Sale(db.File).Insert(product, 2);

                // Once the product is on a sale, Delete throws DataViolationException and the
                // product stays stored.
                Assert.Throws<DataViolationException>(() => service.Delete(product));
                Assert.NotNull(service.GetProduct(product.Id));
            }
        }
    }
}
