using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Services;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Persistence;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Facade.Services.Impl;
using Brinevex.Storage.Local;
using Brinevex.Storage.Local.Services;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Storage
{
    /// <summary>
    /// Tests that share the process-wide container, session and workflow executor run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class TillCollection
    {
        public const string Name = "Till";
    }

    /// <summary>
    /// The sale screen's stack on a temporary Lite database: the services registered as
    /// LocalStorageModule registers them, fresh facades, user 1 signed in, the program's workflow
    /// files loaded, and modal dialogs shown the way the shell shows them.
    /// </summary>
    public sealed class Till : IDisposable
    {
        private readonly Action<ModalDialogPayload> shell = payload => payload.Result = payload.Content?.ShowDialog();

        public Till()
        {
            var file = Db.File;
            BrinevexContainer.Register<IProductService>(Products = new ProductService(file));
            BrinevexContainer.Register<IUserService>(new UserService(file));
            BrinevexContainer.Register<IOrderService>(Orders = new OrderService(file));
            BrinevexContainer.Register<IDocumentService>(Documents = new DocumentService(file));
            BrinevexContainer.Register<ICustomerService>(new CustomerService(file));
            BrinevexContainer.Register<ICashRegisterService>(new CashRegisterService(file));
            BrinevexContainer.Register<IReportingService>(new ReportingService(file));
            BrinevexContainer.Register<IVoidService>(new VoidService(Repository<IVoidedItemsRepository>("VoidedItemRepository", file)));
            BrinevexContainer.Register<IDocumentNumberService>(new DocumentNumberService());
            BrinevexContainer.Register<IDialogService>(new DialogService());
            BrinevexContainer.Register(new ItemsLocator(new ModuleManager(new DirectoryModuleCatalog(Db.Folder))));
            BrinevexContainer.RegisterType<INumericKeyboard, Keyboard>();
            BrinevexContainer.RegisterType<IOpenTablesDialog, OpenTablesDialog>();
            BrinevexContainer.Register(Executor);
            new OrderFacade();
            new DocumentFacade();
            new CustomerFacade();
            new ProductFacade();

            Session.Clear();
            Session.Set(User = new UserService(file).Authenticate(null, "admin"));
            EventAggregator.Instance.GetEvent<ModalDialogEvent>().Subscribe(shell);

            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "Brinevex.Pos", "Workflows")))
            {
                root = root.Parent;
            }
            WorkflowManager.Load(Path.Combine(root.FullName, "Brinevex.Pos", "Workflows"));
        }

        public LiteDatabase Db { get; } = new LiteDatabase();

        public WorkflowExecutor Executor { get; } = new WorkflowExecutor();

        public ProductService Products { get; }

        public OrderService Orders { get; }

        public DocumentService Documents { get; }

        public User User { get; }

        /// <summary>
        /// A repository of Brinevex.Storage.Local.Data that the module creates with
        /// SQLiteRepositoryInitializer.Init.
        /// </summary>
        private static T Repository<T>(string name, string file)
        {
            var type = typeof(LocalStorageModule).Assembly.GetType("Brinevex.Storage.Local.Data." + name);
            return (T)typeof(SQLiteRepositoryInitializer).GetMethod(nameof(SQLiteRepositoryInitializer.Init), new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { file });
        }

        /// <summary>
        /// A product with one tax, saved.
        /// </summary>
        public Product Product(string name, decimal price, decimal taxRate)
        {
            var tax = new Tax { Name = "VAT " + taxRate, Code = "T" + taxRate, Rate = taxRate };
            Products.SaveTax(tax);
            var product = new Product { Name = name, Price = price, Taxes = new TaxList(new[] { tax }) };
            Products.Save(product);
            return Products.GetProduct(product.Id);
        }

        /// <summary>
        /// A new open order of the signed-in user, numbered by the order counter as the floor plan
        /// names it.
        /// </summary>
        public Order NewOrder()
        {
            var order = OrderFacade.Instance.GetOrder(null, User.Id);
            order.User = User;
            order.OrderNumber = OrderFacade.Instance.GetNextOrderNumber();
            return order;
        }

        /// <summary>
        /// Runs the workflow through the executor with the given variables and returns it once it
        /// stops.
        /// </summary>
        public WorkflowContext Run(string name, params (string Name, object Value)[] variables)
        {
            var workflow = WorkflowManager.GetInstance(name);
            foreach (var variable in variables)
            {
                workflow.SetVariable(variable.Name, variable.Value);
            }
            Executor.Execute(new WorkflowExecutorPayload(workflow));
            return workflow;
        }

        /// <summary>
        /// Adds a workflow that runs tasks of Brinevex.Pos.Common one after another, as a .wf file
        /// chains them without its view and printer steps: Next, Positive and Forward go on to the
        /// next task; Back, Revert, Exit, Cancel, Negative and Error end it cancelled.
        /// </summary>
        public static string Chain(string name, params string[] tasks)
        {
            var ids = Enumerable.Range(0, tasks.Length + 3).Select(x => Guid.NewGuid().ToString()).ToList();
            string end = ids[tasks.Length + 1], abort = ids[tasks.Length + 2];
            string To(string type, string target, string label = null) => $"<{type} id=\"{Guid.NewGuid()}\" name=\"{label ?? type}\"><Target>{target}</Target></{type}>";

            var xml = $"<Workflow><Name>{name}</Name><Tasks><StartTask id=\"{ids[0]}\" name=\"Start\"><Transitions>{To("DefaultTransition", ids[1])}</Transitions></StartTask>";
            for (int i = 0; i < tasks.Length; i++)
            {
                string next = ids[i + 2 > tasks.Length ? tasks.Length + 1 : i + 2];
                xml += $"<ExternalTask id=\"{ids[i + 1]}\" name=\"{tasks[i]}\"><AssemblyName>Brinevex.Pos.Common.dll</AssemblyName><ClassName>Brinevex.Pos.Common.Tasks.{tasks[i]}</ClassName><Transitions>" +
                    To("DefaultTransition", next, "Next") + To("Next", next) + To("Positive", next) + To("Forward", next) +
                    string.Concat(new[] { "Back", "Revert", "Exit", "Cancel", "Negative" }.Select(x => To(x, abort))) + To("ErrorTransition", abort, "Error") +
                    "</Transitions></ExternalTask>";
            }
            xml += $"<EndTask id=\"{end}\" name=\"End\" /><AbortTask id=\"{abort}\" name=\"Abort\" /></Tasks></Workflow>";

            var document = new XmlDocument();
            document.LoadXml(xml);
            WorkflowManager.Add(name, document);
            return name;
        }

        public void Dispose()
        {
            EventAggregator.Instance.GetEvent<ModalDialogEvent>().Unsubscribe(shell);
            Session.Clear();
            Db.Dispose();
        }

        /// <summary>
        /// The numeric keyboard: when shown, the cashier enters <see cref="Entry"/>.
        /// </summary>
        public class Keyboard : INumericKeyboard
        {
            public static decimal Entry;

            public event EventHandler<NumericKeyboardEventArgs> ValueChanged;

            public event EventHandler Canceled;

            public string Title { get; set; }

            public string Subtitle { get; set; }

            public decimal Value { get; set; }

            public bool AllowNegativeValue { get; set; }

            public decimal MinValue { get; set; }

            public bool? DialogResult { get; private set; }

            public bool AllowBackdrop => false;

            public bool? ShowDialog()
            {
                ValueChanged?.Invoke(this, new NumericKeyboardEventArgs(Entry));
                return DialogResult = true;
            }

            public void Close() => Canceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The open tables dialog: it keeps the open orders it was shown.
        /// </summary>
        public class OpenTablesDialog : IOpenTablesDialog, IModalDialog
        {
            public static IEnumerable<OrderTotal> Shown;

            public IEnumerable<OrderTotal> Items { get; set; }

            public bool? DialogResult { get; private set; }

            public bool AllowBackdrop => true;

            public bool? ShowDialog()
            {
                Shown = Items;
                return DialogResult = true;
            }

            public void Close()
            {
            }
        }
    }
}
