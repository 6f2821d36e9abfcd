using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Handlers;
using Brinevex.Pos.Print.Stations;
using Brinevex.Pos.Print.Stations.Lite;
using Brinevex.Pos.Print.Stations.Management.ViewModels;
using Brinevex.Pos.Print.Stations.Models;
using Brinevex.Pos.Print.Stations.ViewModels;
using Brinevex.Storage.Local;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class PrintStationsTests
    {
        private class TestCatalog : ModuleCatalog
        {
            public override void Initialize()
            {
            }
        }

        /// <summary>
        /// The kitchen and the bar with their printers chosen in the printer settings, the food
        /// group printed in the kitchen and the beer at the bar as ticked in the group and product
        /// editors' tabs, on the Lite storage of the module.
        /// Each printer is a file that the spooler stand-in writes.
        /// </summary>
        [Fact]
        public void RouterSendsEachItemToItsStationsPrinterByProductThenGroupAndTheRestToTheKitchenTicketPrinter()
        {
            var defaultFile = typeof(SQLiteRepositoryInitializer).GetField("_defaultDatabaseFile", BindingFlags.NonPublic | BindingFlags.Static);
            var previous = defaultFile.GetValue(null);
            var handlers = typeof(PrinterHandlerFactory).GetField("_serviceHandlers", BindingFlags.NonPublic | BindingFlags.Static);
            using (var till = new Till())
            {
                defaultFile.SetValue(null, till.Db.File);
                var catalog = new TestCatalog();
                catalog.Add(new CatalogItem("EscPos", typeof(EscPosServicePrinterHandler)));
                BrinevexContainer.Register(new ItemsLocator(new ModuleManager(catalog)));
                handlers.SetValue(null, null);
                KitchenOrderRouter router = null;
                try
                {
                    new PrintStationsLiteModule().Initialize();
                    var stations = BrinevexContainer.Resolve<IPrintStationService>();
                    var kitchen = new PrintStation { Name = "Kitchen" };
                    var bar = new PrintStation { Name = "Bar" };
                    stations.Insert(kitchen);
                    stations.Insert(bar);

                    var food = new ProductGroup { Name = "Food" };
                    till.Products.Save(food);
                    var soup = till.Product("Soup", 4m, 10);
                    var beer = till.Product("Beer", 3m, 10);
                    var water = till.Product("Water", 1m, 10);
                    foreach (var product in new[] { soup, beer })
                    {
                        product.Group = food;
                        till.Products.Save(product);
                    }
                    // What the group and product editors' print stations tabs do when a station's box is ticked.
                    var groupTab = new ProductGroupPrintStationsViewModel { ProductGroup = food };
                    groupTab.Assign(groupTab.PrintStations.Single(x => x.Name == "Kitchen"), true);
                    Assert.True(groupTab.Save());
                    var productTab = new ProductPrintStationsViewModel { Product = beer };
                    productTab.Assign(productTab.PrintStations.Single(x => x.Name == "Bar"), true);
                    Assert.True(productTab.Save());

                    // What the printer settings page does: the selections first, then the stations.
                    var printers = BrinevexContainer.Resolve<IPrinterProviderService>();
                    var settings = new PrintStationsPrintSettingsViewModel();
                    var selections = settings.Configurations.Select(x => x.Selection).Append(new PosPrinterSelection { Key = IPrinterExtension.StationDefaultPrinterId });
                    foreach (var selection in selections)
                    {
                        selection.PrinterName = Path.Combine(till.Db.Folder, selection.Key);
                        selection.IsEnabled = true;
                        printers.SaveSelection(selection);
                        printers.Save(selection, new PosPrinterSettings { PrinterType = PosPrinterType.EscPos, PaperWidth = 32, NumberOfCopies = 1, CutPaper = true });
                    }
                    Assert.True(settings.Save());

                    var order = till.NewOrder();
                    till.Add(order, soup, 2);
                    till.Add(order, beer, 1);
                    till.Add(order, water, 3);

                    // Without a licence the router stays off, so the kitchen order task prints the
                    // plain kitchen ticket instead; the routing behind the check is run directly.
                    router = new KitchenOrderRouter();
                    router.Initialize();
                    Assert.False(router.IsEnabled);
                    router.Execute(order);

                    var printed = new[] { kitchen, bar }.Select(x => "PrintStation." + x.Id).Append("KitchenTicket").ToDictionary(x => x, x => Read(Path.Combine(till.Db.Folder, x)));
                    Assert.Equal(new[] { "2 x Soup" }, printed["PrintStation." + kitchen.Id]);
                    Assert.Equal(new[] { "1 x Beer" }, printed["PrintStation." + bar.Id]);
                    Assert.Equal(new[] { "3 x Water" }, printed["KitchenTicket"]);
                }
                finally
                {
                    router?.Dispose();
                    defaultFile.SetValue(null, previous);
                    handlers.SetValue(null, null);
                    typeof(PrinterFactory).GetMethod("ClearCache", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// The print stations plugin of the product editor stores the stations chosen for a
        /// product, and a group's plugin reads back only the group's own.
        /// </summary>
        [Fact]
        public void StationsChosenInTheProductEditorAreStoredForTheProductAlone()
        {
            OnStations((till, stations) =>
            {
                var kitchen = new PrintStation { Name = "Kitchen" };
                var bar = new PrintStation { Name = "Bar" };
                stations.Insert(kitchen);
                stations.Insert(bar);
                var group = new ProductGroup { Name = "Drinks" };
                till.Products.Save(group);
                var beer = till.Product("Beer", 3m, 10);

                var editor = new ProductPrintStationsViewModel { Product = beer };
                Assert.Empty(editor.Items);
                editor.Items.Add(bar);
                editor.Items.Add(kitchen);
                Assert.True(editor.Save());

                Assert.Equal(new[] { "Bar", "Kitchen" }, new ProductPrintStationsViewModel { Product = beer }.Items.Select(x => x.Name));
                Assert.Empty(new ProductGroupPrintStationsViewModel { ProductGroup = group }.Items);
            });
        }

        /// <summary>
        /// The back office's print stations tab: a station made and then renamed in the editor is
        /// listed, stored under its new name, and selected for Delete.
        /// </summary>
        [Fact]
        public void StationCreatedAndRenamedInTheEditorIsListedAndSelectedForDelete()
        {
            OnStations((till, stations) =>
            {
                var list = new PrintStationsViewModel();
                Assert.False(list.HasPrintStations);

                // What the tab does with the editor's saves, as a new station and then as the
                // copy of the listed one that Edit opens.
                var editor = new PrintStationViewModel { PrintStation = new PrintStation() };
                editor.Name = "Kitchen";
                Assert.True(editor.Save());
                list.AddPrintStation(editor.PrintStation);
                editor = new PrintStationViewModel { PrintStation = stations.GetPrintStation(list.SelectedItem.Id) };
                editor.Name = "Grill";
                Assert.True(editor.Save());
                list.UpdatePrintStation(editor.PrintStation);

                Assert.Equal(new[] { "Grill" }, list.Items.Select(x => x.Name));
                Assert.Equal(new[] { "Grill" }, new PrintStationsViewModel().Items.Select(x => x.Name));

                // The tab's Delete acts on the saved station; its confirmation is a WPF message
                // box (MessageBoxButton), which cannot load here.
                Assert.True(list.HasPrintStations);
                Assert.True(list.Delete.CanExecute(null));
            });
        }

        /// <summary>
        /// Runs a test on a Till whose database the Lite print stations module keeps its stations in.
        /// </summary>
        private static void OnStations(Action<Till, IPrintStationService> test)
        {
            var defaultFile = typeof(SQLiteRepositoryInitializer).GetField("_defaultDatabaseFile", BindingFlags.NonPublic | BindingFlags.Static);
            var previous = defaultFile.GetValue(null);
            using (var till = new Till())
            {
                defaultFile.SetValue(null, till.Db.File);
                try
                {
                    new PrintStationsLiteModule().Initialize();
                    test(till, BrinevexContainer.Resolve<IPrintStationService>());
                }
                finally
                {
                    defaultFile.SetValue(null, previous);
                }
            }
        }

        /// <summary>
        /// The item lines of a kitchen ticket, once the router's background print has cut it.
        /// </summary>
        private static List<string> Read(string printer)
        {
            for (int i = 0; i < 100 && !(File.Exists(printer) && Encoding.Latin1.GetString(File.ReadAllBytes(printer)).Contains("\u001bi")); i++)
            {
                Thread.Sleep(50);
            }
            return File.Exists(printer) ? Encoding.Latin1.GetString(File.ReadAllBytes(printer)).Split('\n').Where(x => x.Contains(" x ")).ToList() : new List<string>();
        }
    }
}
