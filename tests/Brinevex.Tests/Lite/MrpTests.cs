using System.Globalization;
using System.IO;
using System.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Mrp;
using Brinevex.Pos.Mrp.Lite.Data;
using Brinevex.Pos.Mrp.Services;
using Brinevex.Pos.Mrp.Services.Impl;
using Brinevex.Pos.Mrp.ViewModels;
using Brinevex.Storage.Local;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    [Collection(TillCollection.Name)]
    public class MrpTests
    {
        /// <summary>
        /// The products import with the MRP column that the MRP import plugin adds: the products
        /// take their maximum retail prices, read with a dot in any culture; a row whose price is
        /// no number is reported.
        /// </summary>
        [Fact]
        public void ImportedFileSetsTheMaximumRetailPricesAndABadRowIsReported()
        {
            using (var till = new Till())
            {
                // As MrpDataModule registers the service and the catalog holds the plugin.
                BrinevexContainer.Register<IMrpService>(new MrpService(SQLiteRepositoryInitializer.Init<MrpRepository>(till.Db.File)));
                var manager = new ModuleManager(new DirectoryModuleCatalog(till.Db.Folder));
                manager.Catalog.Add(new CatalogItem { Name = typeof(MrpImportPlugin).FullName, Type = typeof(MrpImportPlugin), InitializationType = InitializationType.OnDemand });
                BrinevexContainer.Register(new ItemsLocator(manager));

                var file = Path.Combine(till.Db.Folder, "mrp.csv");
                File.WriteAllText(file, "Name,SKU,Price,MRP\nTea,T-1,2.5,3.2\nCoffee,C-1,3,4\n");
                var import = new AdvancedImportViewModel { FileName = file };
                import.Preview.Execute(null);
                Assert.True(import.IsValidated);

                // What the import's worker runs after the products: each plugin's own import.
                till.Products.Import(import.Products);
                // The file's dot is the decimal point, as Export writes it, whatever the culture.
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    BrinevexContainer.Resolve<ItemsLocator>().GetItems<IProductsImportPlugin>().Single().Import(import.Products.Cast<ImportedProduct>());
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                var service = BrinevexContainer.Resolve<IMrpService>();
                var prices = till.Products.GetProducts().ToDictionary(x => x.Name, x => service.GetMaximumRetailPrice(x.Id));
                Assert.Equal((3.2m, 4m), (prices["Tea"], prices["Coffee"]));

                File.WriteAllText(file, "Name,Price,MRP\nScone,cheap,2\n");
                var bad = new AdvancedImportViewModel { FileName = file };
                bad.Preview.Execute(null);
                Assert.False(bad.IsValidated);
                Assert.NotNull(bad.ErrorMessage);
            }
        }

        /// <summary>
        /// The maximum retail price entered in the product editor's MRP tab (its view model) is
        /// stored for the product.
        /// </summary>
        [Fact]
        public void MaximumRetailPriceEnteredInTheProductEditorIsStored()
        {
            using (var till = new Till())
            {
                // As MrpDataModule registers the service.
                BrinevexContainer.Register<IMrpService>(new MrpService(SQLiteRepositoryInitializer.Init<MrpRepository>(till.Db.File)));
                var tea = till.Product("Tea", 2.5m, 10m);

                var tab = new ProductMrpViewModel { Product = tea, MaximumRetailPrice = 3.2m };
                Assert.True(tab.Save());

                Assert.Equal(3.2m, new ProductMrpViewModel { Product = till.Products.GetProduct(tea.Id) }.MaximumRetailPrice);
            }
        }
    }
}
