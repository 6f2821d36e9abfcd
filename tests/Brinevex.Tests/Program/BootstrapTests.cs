using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading;
using System.Xml.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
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
        public void NonVisualBootstrapTasksMigrateConnectAndLoadProductsInOrderAndCompleteAfterTheContextIsDisposed()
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

                // Brinevex.Pos.Bootstrap.wf with only its tasks that need no window, without the
                // router to the fiscal items' error pages: each goes on to the next one kept, every
                // other transition to Abort. Connect, which defers its work to
                // Application.Current.Dispatcher, is DeferredConnect.
                var tasks = XDocument.Load(Path.Combine(Root, "Workflows", "Brinevex.Pos.Bootstrap.wf")).Root.Element("Tasks");
                var connect = tasks.Elements("ExternalTask").Single(x => (string)x.Element("ClassName") == typeof(Connect).FullName);
                connect.Element("AssemblyName").Value = "Brinevex.Tests.dll";
                connect.Element("ClassName").Value = typeof(DeferredConnect).FullName;
                var kept = new[] { typeof(MigrationsTask).FullName, typeof(DeferredConnect).FullName, typeof(ProductLoader).FullName };
                tasks.Elements("ExternalTask").Where(x => !kept.Contains((string)x.Element("ClassName"))).Concat(tasks.Elements("RouterTask")).ToList().ForEach(x => x.Remove());
                var chain = tasks.Elements().ToList();
                var abort = (string)tasks.Element("AbortTask").Attribute("id");
                for (int i = 0; i < chain.Count - 2; i++)
                {
                    chain[i].Descendants("Target").ToList().ForEach(x => x.Value = x.Parent.Name.LocalName == "DefaultTransition" ? (string)chain[i + 1].Attribute("id") : abort);
                }
                var workflows = Directory.CreateDirectory(Path.Combine(folder, "Workflows")).FullName;
                tasks.Document.Save(Path.Combine(workflows, "Brinevex.Pos.Bootstrap.wf"));
                WorkflowManager.Load(workflows);

                var executed = new List<string>();
                var group = new ProductGroup { Name = "Drinks" };
                var completed = new ManualResetEventSlim();
                DeferredConnect.Pending = null;

                // As Bootstrap.RunBootstrapWorkflow runs it: the context is disposed when Execute
                // returns, while Connect's work still waits for the dispatcher.
                using (var context = WorkflowManager.GetInstance("Brinevex.Pos.Bootstrap"))
                {
                    context.TaskExecuting += (sender, e) =>
                    {
                        executed.Add(e.Task.GetType().Name);
                        if (e.Task is ProductLoader)
                        {
                            var products = BrinevexContainer.Resolve<IProductService>();
                            products.Save(group);
                            products.Save(new Product { Name = "Cola", Code = "100", Price = 2.5m, Group = group });
                        }
                    };
                    context.Completed += (sender, e) => { Assert.False(e.Cancel); completed.Set(); };

                    new WorkflowExecutor().Execute(new WorkflowExecutorPayload(context));
                }

                Assert.True(SpinWait.SpinUntil(() => DeferredConnect.Pending != null, TimeSpan.FromSeconds(60)));
                Assert.False(completed.IsSet);
                DeferredConnect.Pending();

                Assert.True(completed.Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { nameof(StartTask), nameof(MigrationsTask), nameof(DeferredConnect), nameof(ProductLoader), nameof(EndTask) }, executed);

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

            // Every assembly of every module folder: the module's own and those it ships beside it.
            var expected = Directory.GetDirectories(Path.Combine(Root, "Modules")).SelectMany(x => Directory.GetFiles(x, "*.dll")).Select(x => (Path.GetRelativePath(Root, x), false)).ToList();
            Assert.Contains((Path.Combine("Modules", "Brinevex.Storage.Local", "Brinevex.Storage.Local.dll"), false), expected);
            Assert.Equal(expected.Order(), files.Order());
        }

        [Fact]
        public void WithoutALicenceTheRegistrationStepGoesOnPastTheOptionalModulesWithoutItsPage()
        {
            using (var till = new Till())
            {
                BrinevexContainer.Register<IModuleManager>(new LicensedModules());
                var views = new List<string>();
                Action<ViewRequestPayload> shown = x => views.Add(x.Uri);
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Subscribe(shown);

                // The bootstrap with its Registration step alone, then its end: the login follows.
                var bootstrap = WorkflowManager.GetInstance("Brinevex.Pos.Bootstrap");
                var registration = bootstrap.Tasks.Single(x => x.Name == "Registration");
                bootstrap.Tasks.OfType<StartTask>().Single().Transitions.Single().TaskID = registration.ID.ToString();
                registration.Transitions.Single(x => x.Type == TransitionType.DefaultTransition).TaskID = bootstrap.Tasks.OfType<EndTask>().Single().ID.ToString();
                var completed = false;
                bootstrap.Completed += (sender, e) => completed = !e.Cancel;
                till.Executor.Execute(new WorkflowExecutorPayload(bootstrap));
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Unsubscribe(shown);

                Assert.True(completed);
                Assert.Empty(views);
            }
        }

        /// <summary>
        /// "Prices exclude tax" chosen on the onboarding's price display page is kept in the
        /// application settings, which it then saves (their file is written by XmlSerializer, which
        /// reads WPF's FlowDirection here and throws), and the page opened again shows it.
        /// </summary>
        [Fact]
        public void PriceDisplayChosenOnTheOnboardingIsKeptInTheApplicationSettings()
        {
            var stored = ApplicationData.Instance.UseTaxInclusiveSalesPrice;
            try
            {
                var page = new OnboardingViewModel();
                Assert.Throws<InvalidOperationException>(() => page.IsTaxExclusivePrice = true);

                Assert.False(ApplicationData.Instance.UseTaxInclusiveSalesPrice);
                var read = new OnboardingViewModel();
                Assert.True(read.IsTaxExclusivePrice);
                Assert.False(read.IsTaxInclusivePrice);
            }
            finally
            {
                ApplicationData.Instance.UseTaxInclusiveSalesPrice = stored;
            }
        }

        /// <summary>
        /// The module manager with the Lite program's licensed modules, print stations and e-mail
        /// reports, both optional: their assemblies name WPF types, so a catalog of the module
        /// folder cannot list them here.
        /// </summary>
        private class LicensedModules : IModuleManager
        {
            public event EventHandler<AssemblyLoadingEventArgs> AssemblyLoading { add { } remove { } }
            public event EventHandler<ModuleLoadingEventArgs> ModuleLoading { add { } remove { } }
            public event EventHandler<ModuleEventArgs> ModuleLoaded { add { } remove { } }
            public event EventHandler<ModuleLoadingEventArgs> ModuleInitializing { add { } remove { } }
            public event EventHandler<ModuleEventArgs> ModuleInitialized { add { } remove { } }
            public event EventHandler<ModuleEventArgs> ModuleValidated { add { } remove { } }
            public event EventHandler<ModuleEventArgs> ModuleRemoved { add { } remove { } }

            public IModuleCatalog Catalog => null;

            public IEnumerable<IModule> Modules { get; } = new IModule[] { new PrintStationsModule(), new EmailReportingModule() };

            public T CreateInstance<T>(CatalogItem item) => default;

            public void Initialize()
            {
            }
        }

        /// <summary>
        /// ProgrammeFiscalItems ends with FAILED_FISCAL_ITEMS set, null when the printer failed
        /// before any item, and takes Break: the start shows the page of the failed items or of the
        /// printer's errors.
        /// </summary>
        [Fact]
        public void FiscalItemsBreakShowsTheFailedItemsOrThePrinterErrors()
        {
            WorkflowManager.Load(Path.Combine(Root, "Workflows"));
            var views = new List<string>();
            Action<ViewRequestPayload> shown = x => views.Add(x.Uri);
            EventAggregator.Instance.GetEvent<ViewRequestEvent>().Subscribe(shown);
            try
            {
                foreach (var failed in new[] { new List<Product> { new Product { Name = "Tea" } }, null })
                {
                    var bootstrap = WorkflowManager.GetInstance("Brinevex.Pos.Bootstrap");
                    bootstrap.SetVariable("FAILED_FISCAL_ITEMS", failed);
                    bootstrap.Tasks.Single(x => x.Name == "Programme fiscal items").ChooseTransition(TransitionType.Break);
                }
            }
            finally
            {
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Unsubscribe(shown);
            }

            Assert.Equal(new[] { "/Brinevex.Pos.FiscalPrinter;component/Views/ResolveFiscalItemsErrors.xaml", "/Brinevex.Pos.FiscalPrinter;component/Views/ResolveFiscalPrinterErrors.xaml" }, views);
        }

        /// <summary>
        /// Every library of the build (unsigned) that a module's assembly references is in the
        /// program's own output folder or one of its module folders, not only beside the tests.
        /// </summary>
        [Fact]
        public void ProgramOutputHoldsTheLibrariesEachModuleReferences()
        {
            var tests = Path.GetFullPath(Path.Combine(Root, "..", "..", ".."));
            var program = Path.Combine(tests, "..", "..", "Brinevex.Pos", Path.GetRelativePath(tests, Root));
            var modules = Directory.GetFiles(Path.Combine(program, "Modules"), "*.dll", SearchOption.AllDirectories);
            var shipped = Directory.GetFiles(program, "*.dll").Concat(modules).Select(Path.GetFileNameWithoutExtension).ToHashSet();

            var missing = new List<string>();
            foreach (var module in modules)
            {
                using (var file = new PEReader(File.OpenRead(module)))
                {
                    var metadata = file.GetMetadataReader();
                    missing.AddRange(metadata.AssemblyReferences.Select(metadata.GetAssemblyReference).Where(x => x.PublicKeyOrToken.IsNil)
                        .Select(x => metadata.GetString(x.Name)).Where(x => !shipped.Contains(x)).Select(x => Path.GetFileName(module) + ": " + x));
                }
            }
            Assert.Empty(missing);
        }

        /// <summary>
        /// Connect as the dispatcher runs it: its work waits in <see cref="Pending"/> until the
        /// test runs it, then connects and goes on.
        /// </summary>
        public class DeferredConnect : Task
        {
            public static Action Pending;

            public override void Execute() => Pending = () => ChooseTransition(BrinevexContainer.Resolve<IConnectionService>().Connect() ? TransitionType.DefaultTransition : TransitionType.Exit);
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
