using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Services;
using Brinevex.Pos.Common.Tasks.Documents;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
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
            BrinevexContainer.Register<IFloorPlanService>(new FloorPlanService(file));
            BrinevexContainer.Register<ICompanyService>(new CompanyService(file));
            BrinevexContainer.Register<IPrinterProviderService>(new PrinterProviderService(file));
            BrinevexContainer.Register<IReportingService>(new ReportingService(file));
            BrinevexContainer.Register<IApplicationService>(new ApplicationService(file));
            BrinevexContainer.Register<IVoidService>(new VoidService(Repository<IVoidedItemsRepository>("VoidedItemRepository", file)));
            BrinevexContainer.Register<ITemplateService>(new TemplateService(Repository<ITemplateRepository>("TemplateRepository", file)));
            BrinevexContainer.Register<IDocumentNumberService>(new DocumentNumberService());
            BrinevexContainer.Register<ICreditService>(new CreditService(Repository<ICreditRepository>("CreditRepository", file)));
            BrinevexContainer.Register<IDialogService>(new DialogService());
            BrinevexContainer.Register(new ItemsLocator(new ModuleManager(new DirectoryModuleCatalog(Db.Folder))));
            BrinevexContainer.RegisterType<INumericKeyboard, Keyboard>();
            BrinevexContainer.RegisterType<IOpenTablesDialog, OpenTablesDialog>();
            BrinevexContainer.Register(Executor);
            new OrderFacade();
            new DocumentFacade();
            new CustomerFacade();
            new ProductFacade();

            // The WPF designer flag that view models read: false outside a designer (no WPF here).
            typeof(Pos.ViewModels.ViewModelBase).GetField("isInDesignMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

            Session.Clear();
            Session.Set(User = new UserService(file).Authenticate(null, "admin"));
            EventAggregator.Instance.GetEvent<ModalDialogEvent>().Subscribe(shell);

            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "Brinevex.Pos", "Workflows")))
            {
                root = root.Parent;
            }
            WorkflowManager.Load(Workflows = Path.Combine(root.FullName, "Brinevex.Pos", "Workflows"));

            // Steps whose own body names a WPF type cannot be compiled here (ValidateOrderItemTask and
            // ValidateStockDateTask use Application.Current, DisplayItem the XAML StringFormatExtension,
            // PosDocumentTask MessageBoxButton): their workflows run without them, the document one
            // with PosDocumentStep.
            Chain("Brinevex.Pos.Order.Item", "AddItemPreprocessingTask", "PromotionsTask", "AddItem");
            Chain("Brinevex.Pos.Document", typeof(PosDocumentStep).FullName);
            Chain("Brinevex.Pos.Document.Create", "Documents.CreateDocumentTask", "Documents.CreateManufacturesTask", "Documents.UpdateStockQuantitiesTask", "Documents.UpdateAveragePriceTask");
        }

        public LiteDatabase Db { get; } = new LiteDatabase();

        public WorkflowExecutor Executor { get; } = new WorkflowExecutor();

        public ProductService Products { get; }

        public OrderService Orders { get; }

        public DocumentService Documents { get; }

        public User User { get; }

        public string Workflows { get; }

        /// <summary>
        /// Loads the program's workflow with the steps of the given classes (Brinevex.Pos.Common.Tasks.*),
        /// whose bodies name WPF types, replaced by steps of this assembly.
        /// </summary>
        public void Replace(string workflow, params (string Task, Type Step)[] steps)
        {
            var document = new XmlDocument();
            document.Load(Path.Combine(Workflows, workflow + ".wf"));
            foreach (XmlNode node in document.SelectNodes("//ExternalTask"))
            {
                foreach (var step in steps.Where(x => node["ClassName"].InnerText == "Brinevex.Pos.Common.Tasks." + x.Task))
                {
                    node["AssemblyName"].InnerText = "Brinevex.Tests.dll";
                    node["ClassName"].InnerText = step.Step.FullName;
                }
            }
            WorkflowManager.Add(workflow, document);
        }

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
        /// A product with its taxes, saved.
        /// </summary>
        public Product Product(string name, decimal price, params decimal[] taxRates)
        {
            var taxes = taxRates.Select(rate => new Tax { Name = "VAT " + rate, Code = "T" + rate, Rate = rate }).ToList();
            foreach (var tax in taxes)
            {
                Products.SaveTax(tax);
            }
            var product = new Product { Name = name, Price = price, Taxes = new TaxList(taxes) };
            Products.Save(product);
            return Products.GetProduct(product.Id);
        }

        /// <summary>
        /// A new open order of the signed-in user, as LoadOrder opens it without an order number.
        /// </summary>
        public Order NewOrder() => Run(Chain("Storage.Order.Load", "LoadOrder"), ("OrderNumber", null)).GetVariable<Order>("Order");

        /// <summary>
        /// Adds the product with the item the sale screen makes (MainViewModel.OnItemSelected),
        /// through the add-item workflow.
        /// </summary>
        public OrderItem Add(Order order, Product product, decimal quantity)
        {
            var item = new OrderItem { Product = product, Price = product.Price, Quantity = quantity, Taxes = new TaxList(product.Taxes), RoundNumber = order.RoundNumber };
            Run("Brinevex.Pos.Order.Item", ("Order", order), ("Item", item));
            return item;
        }

        /// <summary>
        /// The Brinevex.Pos.Order.Save workflow without its kitchen printing.
        /// </summary>
        public WorkflowContext SaveOrder(Order order) => Run(Chain("Storage.Order.Save", "RemoveVoidedItemsTask", "SaveOrderTask"), ("Order", order));

        /// <summary>
        /// The Brinevex.Pos.Payment workflow past its payment view, which sets "PAYMENTS", without
        /// its display, validation and printing steps; returns the document it stored.
        /// </summary>
        public Document Pay(Order order, params Payment[] payments)
        {
            var payment = Run(Chain("Storage.Payment", "Payments.ClearVoidItemsTask", "Documents.DocumentWorkflowRunner", "Payments.ClearOrder"),
                ("Order", order), ("PAYMENTS", payments.ToList()));
            Assert.False(payment.IsCanceled);
            return Documents.GetDocument(payment.GetVariable<Document>("Document").Id);
        }

        /// <summary>
        /// Runs SecurityService's authorization of the key and enters the passwords one by one on
        /// its page, as the login page hands them on. The list gets what AuthorizationCompleted
        /// reports.
        /// </summary>
        public List<AuthorizationEventArgs> Authorize(string securityKey, params string[] passwords)
        {
            var completed = new List<AuthorizationEventArgs>();
            var security = new SecurityService();
            security.AuthorizationCompleted += (sender, e) => completed.Add(e);
            security.Authorize(new AuthorizationPayload(securityKey));
            foreach (var password in passwords)
            {
                Executor.Current.SetVariable("Password", password);
                Executor.CurrentTask.ChooseTransition(null as string);
            }
            return completed;
        }

        /// <summary>
        /// The rows of a query on the database.
        /// </summary>
        public List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SQLiteConnection("Data Source=" + Db.File))
            {
                connection.Open();
                using (var reader = new SQLiteCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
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
        /// Adds a workflow that runs tasks one after another, as a .wf file chains them without its
        /// view and printer steps: Next, Positive and Forward go on to the next task; Back, Revert,
        /// Exit, Cancel, Negative and Error end it cancelled. A task is a class of
        /// Brinevex.Pos.Common.Tasks or of this assembly.
        /// </summary>
        public static string Chain(string name, params string[] tasks)
        {
            var ids = Enumerable.Range(0, tasks.Length + 3).Select(x => Guid.NewGuid().ToString()).ToList();
            string end = ids[tasks.Length + 1], abort = ids[tasks.Length + 2];
            string To(string type, string target, string label = null) => $"<{type} id=\"{Guid.NewGuid()}\" name=\"{label ?? type}\"><Target>{target}</Target></{type}>";

            var xml = $"<Workflow><Name>{name}</Name><Tasks><StartTask id=\"{ids[0]}\" name=\"Start\"><Transitions>{To("DefaultTransition", ids[1])}</Transitions></StartTask>";
            for (int i = 0; i < tasks.Length; i++)
            {
                var own = tasks[i].StartsWith("Brinevex.Tests.");
                xml += $"<ExternalTask id=\"{ids[i + 1]}\" name=\"{tasks[i]}\"><AssemblyName>{(own ? "Brinevex.Tests.dll" : "Brinevex.Pos.Common.dll")}</AssemblyName>" +
                    $"<ClassName>{(own ? "" : "Brinevex.Pos.Common.Tasks.")}{tasks[i]}</ClassName><Transitions>" +
                    string.Concat(new[] { "DefaultTransition", "Next", "Positive", "Forward" }.Select(x => To(x, ids[i + 2], x == "DefaultTransition" ? "Next" : null))) +
                    string.Concat(new[] { "Back", "Revert", "Exit", "Cancel", "Negative" }.Select(x => To(x, abort))) + To("ErrorTransition", abort, "Error") +
                    "</Transitions></ExternalTask>";
            }
            xml += $"<EndTask id=\"{end}\" name=\"End\" /><AbortTask id=\"{abort}\" name=\"Abort\" /></Tasks></Workflow>";

            var document = new XmlDocument();
            document.LoadXml(xml);
            WorkflowManager.Add(name, document);
            return name;
        }

        /// <summary>
        /// What PosDocumentTask.Execute runs for a valid document: the task's own
        /// CreateDocumentFromOrder on the order's summary and the payments, then the save through
        /// DocumentFacade; the document goes into the "Document" variable.
        /// </summary>
        public static void SaveDocument(PosDocumentTask task)
        {
            var payments = task.Context.GetVariable<IEnumerable<Payment>>("PAYMENTS").Select(x => (Payment)x.Clone()).ToList();
            var order = task.Order.GetSummary(false);
            task.Order.CopyPropertiesTo(order);
            var create = typeof(PosDocumentTask).GetMethod("CreateDocumentFromOrder", BindingFlags.NonPublic | BindingFlags.Instance);
            var document = (Document)create.Invoke(task, new object[] { order, payments });

            Assert.True(ModelValidator.Validate(document).IsValid);
            var result = DocumentFacade.Instance.Save(new DocumentPayload(document, DocumentSource.CashRegister));
            Assert.Null(result.Error);

            task.Context.SetVariable("Document", document);
            task.ChooseTransition();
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

            public event EventHandler Canceled { add { } remove { } }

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

            public void Close()
            {
            }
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

    /// <summary>
    /// A step that goes on later, as ValidateOrderItemTask does through the dispatcher:
    /// <see cref="RunPending"/> is the dispatcher's turn.
    /// </summary>
    public class DispatchedStep : Task
    {
        private static readonly Queue<Action> pending = new Queue<Action>();

        public override void Execute() => pending.Enqueue(() => ChooseTransition());

        public static void RunPending()
        {
            while (pending.Count > 0)
            {
                pending.Dequeue()();
            }
        }
    }

    /// <summary>
    /// A step that goes on through its first transition, as the step it replaces does on good input.
    /// </summary>
    public class FirstTransitionStep : Task
    {
        public override void Execute() => ChooseTransition(Transitions.First().Name);
    }

    /// <summary>
    /// PosDocumentTask, whose Execute cannot be compiled without WPF, as it runs for a valid document.
    /// </summary>
    public class PosDocumentStep : PosDocumentTask
    {
        public override void Execute() => Till.SaveDocument(this);
    }

    /// <summary>
    /// RefundDocumentTask (the refund document type) as it runs for a valid document.
    /// </summary>
    public class RefundDocumentStep : RefundDocumentTask
    {
        public override void Execute() => Till.SaveDocument(this);
    }
}
