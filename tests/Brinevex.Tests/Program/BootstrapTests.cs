using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Program
{
    /// <summary>
    /// Startup on the program folder laid out beside the tests, with the database in a temporary
    /// folder as the Lite settings name it.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class BootstrapTests
    {
        private static readonly string Root = AppContext.BaseDirectory;

        [Fact]
        public void NonVisualBootstrapTasksMigrateConnectAndLoadProductsInOrder()
        {
            var folder = Directory.CreateTempSubdirectory("bootstrap").FullName;
            var previous = Configuration<Config>.Instance.DatabasePath;
            Configuration<Config>.Instance.DatabasePath = Path.Combine(folder, "Data", "pos.db");
            try
            {
                BrinevexContainer.Register<IMigrationService>(new MigrationService());
                BrinevexContainer.Register<IConnectionService>(new ConnectionService());
                BrinevexContainer.Register<IProductService>(new ProductService());
                new ProductFacade();

                // Brinevex.Pos.Bootstrap.wf with only its tasks that need no window: each goes on
                // to the next one kept, every other transition to Abort. Connect is left out (it
                // runs on Application.Current.Dispatcher): its connection service is called where
                // it would run, before the products are loaded.
                var tasks = XDocument.Load(Path.Combine(Root, "Workflows", "Brinevex.Pos.Bootstrap.wf")).Root.Element("Tasks");
                var kept = new[] { typeof(MigrationsTask).FullName, typeof(ProductLoader).FullName };
                tasks.Elements("ExternalTask").Where(x => !kept.Contains((string)x.Element("ClassName"))).ToList().ForEach(x => x.Remove());
                var chain = tasks.Elements().ToList();
                var abort = (string)tasks.Element("AbortTask").Attribute("id");
                for (int i = 0; i < chain.Count - 2; i++)
                {
                    chain[i].Descendants("Target").ToList().ForEach(x => x.Value = x.Parent.Name.LocalName == "DefaultTransition" ? (string)chain[i + 1].Attribute("id") : abort);
                }
                var workflows = Directory.CreateDirectory(Path.Combine(folder, "Workflows")).FullName;
                tasks.Document.Save(Path.Combine(workflows, "Brinevex.Pos.Bootstrap.wf"));
                WorkflowManager.Load(workflows);

                var context = WorkflowManager.GetInstance("Brinevex.Pos.Bootstrap");
                var executed = new List<string>();
                var connected = false;
                var group = new ProductGroup { Name = "Drinks" };
                var completed = new ManualResetEventSlim();
                context.TaskExecuting += (sender, e) =>
                {
                    executed.Add(e.Task.GetType().Name);
                    if (e.Task is ProductLoader)
                    {
                        connected = BrinevexContainer.Resolve<IConnectionService>().Connect();
                        var products = BrinevexContainer.Resolve<IProductService>();
                        products.Save(group);
                        products.Save(new Product { Name = "Cola", Code = "100", Price = 2.5m, Group = group });
                    }
                };
                context.Completed += (sender, e) => completed.Set();

                new WorkflowExecutor().Execute(new WorkflowExecutorPayload(context));

                Assert.True(completed.Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { nameof(StartTask), nameof(MigrationsTask), nameof(ProductLoader), nameof(EndTask) }, executed);
                Assert.False(context.IsCanceled);
                Assert.True(connected);

                var scripts = Directory.GetFiles(Path.Combine(Root, "Migrations", "Lite"), "*.sql").Select(Path.GetFileName).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
                Assert.Equal(scripts, Select(Configuration<Config>.Instance.DatabasePath, "SELECT Script FROM MigrationHistory ORDER BY Script"));
                Assert.Subset(Select(Configuration<Config>.Instance.DatabasePath, "SELECT name FROM sqlite_master WHERE type = 'table'").ToHashSet(), new HashSet<string> { "Product", "ProductGroup", "User" });

                Assert.Equal("Cola", ProductFacade.Instance.ProductList.Single().Name);
                Assert.Same(ProductFacade.Instance.ProductList.Single(), ProductFacade.Instance.Products["100"]);
                Assert.Contains(group.Id, ProductFacade.Instance.ProductGroups.Keys);
            }
            finally
            {
                Configuration<Config>.Instance.DatabasePath = previous;
                WorkflowManager.Load(Path.Combine(Root, "Workflows"));
                SQLiteConnection.ClearAllPools();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BootstrapModuleLoadingReadsEveryModuleAssemblyOfTheModulesFolder()
        {
            var bootstrap = new Bootstrap();
            var files = new List<(string, bool)>();

            // The module manager Bootstrap creates, with its own AssemblyLoading handler
            // (CompatibilityValidator on each file) before the recorder.
            using (var manager = new ModuleManager())
            {
                manager.AssemblyLoading += (EventHandler<AssemblyLoadingEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<AssemblyLoadingEventArgs>), bootstrap, "OnAssemblyLoading");
                manager.AssemblyLoading += (sender, e) => files.Add((Path.GetRelativePath(Root, e.FileName), e.Cancel));
                manager.Initialize();
            }

            var modules = new[] { "Brinevex.Pos.CashRegisters", "Brinevex.Pos.ExpirationDate", "Brinevex.Pos.Loyalty", "Brinevex.Pos.Management", "Brinevex.Pos.Management.Customers", "Brinevex.Pos.Management.Documents", "Brinevex.Pos.Management.PaymentTypes", "Brinevex.Pos.Management.Products", "Brinevex.Pos.MovingAveragePrice", "Brinevex.Pos.Print", "Brinevex.Pos.PriceLists", "Brinevex.Pos.Stock", "Brinevex.Pos.StockControl", "Brinevex.Pos.Users", "Brinevex.Storage.Local" };
            var expected = modules.Select(x => (Path.Combine("Modules", x, x + ".dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.Management.Customers", "Brinevex.Pos.Management.Customers.Validation.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.ExpirationDate", "Brinevex.Pos.ExpirationDate.Lite.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.StockControl", "Brinevex.Pos.StockControl.Local.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.MovingAveragePrice", "Brinevex.Pos.MovingAveragePrice.Lite.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.Loyalty", "Brinevex.Pos.Loyalty.Local.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.PriceLists", "Brinevex.Pos.PriceLists.Lite.dll"), false))
                .Append((Path.Combine("Modules", "Brinevex.Pos.PriceLists", "Brinevex.Pos.PriceLists.Management.dll"), false));
            Assert.Equal(expected.OrderBy(x => x.Item1), files.OrderBy(x => x.Item1));
        }

        private static List<string> Select(string database, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + database))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var result = new List<string>();
                    while (reader.Read())
                    {
                        result.Add(reader.GetString(0));
                    }
                    return result;
                }
            }
        }
    }
}
