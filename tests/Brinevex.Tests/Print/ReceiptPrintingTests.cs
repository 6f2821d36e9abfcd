using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.ReceiptPrinter.Handlers;
using Brinevex.Pos.Print.Services;
using Brinevex.Pos.Facade;
using Brinevex.Tests.EInvoice;
using Brinevex.Tests.Storage;
using Report = FastReport.Report;
using Xunit;

namespace Brinevex.Tests.Print
{
    /// <summary>
    /// Keeps what would go to the device: GenericTextPrinter sends the same text to the spooler.
    /// </summary>
    public class TextCapturePrinter : IPrinter
    {
        public List<string> Lines { get; } = new List<string>();
        public bool JobEnded { get; private set; }
        public PosPrinterSettings Settings { get; set; }
        public void BeginJob() => JobEnded = false;
        public void EndJob() => JobEnded = true;
        public void PrintLine(string text) => Print(text);
        public void PrintLine(string text, PrintLineAlignment alignment) => Print(text);
        public void PrintLine(string text, PrintLineAlignment alignment, PrintLineFormat formatting) => Print(text);
        public void PrintLine(string text, PrintLineFormat formatting) => Print(text);
        public void Print(string text) => Lines.AddRange(text.Replace("\r", string.Empty).Split('\n'));
        public void PrintBitmap() { }
        public void PrintBarcode(string text, bool printText = true) { }
        public void PrintQRCode(string text, int size) { }
    }

    [Collection(TillCollection.Name)]
    public class ReceiptPrintingTests
    {
        private const int Width = 32;
        private readonly TextCapturePrinter printer = new TextCapturePrinter();

        public ReceiptPrintingTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            foreach (var key in new[] { "Refund", "CashReceipt.Total", "CashReceipt.Tax", "CashReceipt.TotalAmount:Total amount", "CashReceipt.Customer", "CashReceipt.Address", "CashReceipt.ReceiptNumber:Receipt" })
            {
                TranslationService.LanguageDictionary["Invoices.Documents.Print." + key.Split(':')[0]] = key.Split(':', '.').Last();
            }
        }

        private static string Line(string left, string right) => left + new string(' ', Width - left.Length - right.Length) + right;

        /// <summary>
        /// The shop as the settings screens store it (company, address pattern, "Service" printer
        /// and its settings), then a cash sale of two teas at 10% and a cake at 20% tax.
        /// </summary>
        private static Document Sell(Till till)
        {
            BrinevexContainer.Resolve<ICompanyService>().Save(new Company { Name = "Corner Shop", StreetName = "Main street", BuildingNumber = "4", City = "Split", TaxNumber = "HR-1", Country = new Country { Name = "Croatia", Code = "HR" } });
            BrinevexContainer.Resolve<ITemplateService>().SaveTemplate("Address.Pattern", "%STREET_NAME% %BUILDING_NUMBER%, %CITY%");

            var printers = BrinevexContainer.Resolve<IPrinterProviderService>();
            var selection = new PosPrinterSelection { Key = "Service", PrinterName = "Counter", IsEnabled = true };
            printers.SaveSelection(selection);
            printers.Save(selection, new PosPrinterSettings { PaperWidth = Width, NumberOfCopies = 1 });

            var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
            till.Documents.SavePaymentType(cash);
            var order = till.NewOrder();
            till.Add(order, till.Product("Tea", 11m, 10), 2);
            till.Add(order, till.Product("Cake", 24m, 20), 1);
            return till.Pay(order, new Payment(cash, 46m));
        }

        private void PrintWithCapture(Action<PrintService> print)
        {
            // The lookup event is how a module hands its own printer to PrinterFactory.
            Action<PosPrinterLookupEventArgs> lookup = e => { e.Printer = printer; e.IsHandled = e.PrinterName == "Counter"; };
            EventAggregator.Instance.GetEvent<PosPrinterLookupEvent>().Subscribe(lookup);
            try
            {
                print(new PrintService());
            }
            finally
            {
                EventAggregator.Instance.GetEvent<PosPrinterLookupEvent>().Unsubscribe(lookup);
                typeof(PrinterFactory).GetMethod("ClearCache", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
        }

        [Fact]
        public void CashReceiptOfPaidSaleListsHeaderItemsTaxesAndTotal()
        {
            using (var till = new Till())
            {
                var sale = Sell(till);
                PrintWithCapture(service => service.PrintCashReceipt(sale));
            }

            var lines = printer.Lines;
            Assert.Equal(("Corner Shop", Width), (lines[0], printer.Settings.PaperWidth));
            Assert.Contains("Address: Main street 4, Split", lines);
            Assert.Contains("Receipt: 1", lines);
            Assert.Equal(new[] { "Tea", Line("2 *", "11.00"), "Cake", Line("1 *", "24.00") }, lines.SkipWhile(x => x != "Tea").Take(4));
            Assert.Contains(Line("Total:", "40.00"), lines);
            Assert.Contains(Line("Tax:", "6.00"), lines);
            Assert.Contains(Line("Total amount:", "46.00"), lines);
            Assert.True(printer.JobEnded);
        }

        [Fact]
        public void RefundSlipOfAStoredRefundNegatesItsLinesAndTotalsAndLeavesTheDefaultCustomerOff()
        {
            using (var till = new Till())
            {
                // The whole sale returned to its payment type, as the refund screen hands it on.
                var sale = Sell(till);
                var order = new Order { User = till.User };
                sale.Items.ForEach(x => order.Add(new OrderItem { Product = x.Product, Quantity = x.Quantity, Price = x.Price, Taxes = x.Taxes }));
                var context = till.Run(Till.Chain("Storage.Refund", typeof(RefundDocumentStep).FullName), ("Order", order),
                    ("PAYMENTS", sale.Payments.Select(x => new Payment(x.PaymentType, x.Amount)).ToList()), ("ReferenceDocumentNumber", sale.Number));
                var refund = till.Documents.GetDocument(context.GetVariable<Document>("Document").Id);
                PrintWithCapture(service => service.PrintRefund(refund));
                var lines = printer.Lines;
                Assert.Contains("Refund: " + refund.Number, lines);
                Assert.DoesNotContain(lines, x => x.StartsWith("Customer:"));
                Assert.Equal(new[] { "Tea", Line("-2 *11.00", "-22.00"), "Cake", Line("-1 *24.00", "-24.00") }, lines.SkipWhile(x => x != "Tea").Take(4));
                Assert.Contains(Line("Total:", "-40.00"), lines);
                Assert.Contains(Line("Tax:", "-6.00"), lines);
                Assert.Contains(Line("Total amount:", "-46.00"), lines);
            }
        }

        [Fact]
        public void PastSaleIsReprintedAndRefundedFromTheSalesHistory()
        {
            using (var till = new Till())
            {
                var sale = Sell(till);

                // The sales history's actions as Bootstrap puts them into the module catalog.
                var manager = new ModuleManager(new DirectoryModuleCatalog(till.Db.Folder));
                typeof(WorkflowExecutor).Assembly.GetType("Brinevex.Pos.Common.ApplicationModulesInitializer").GetMethod("InitializeWith", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { manager });
                var locator = new ItemsLocator(manager);
                BrinevexContainer.Register(locator);
                BrinevexContainer.Register<IPrintService>(new PrintService());
                till.Replace("Brinevex.Pos.Refund", ("Documents.ValidateRefundTask", typeof(FirstTransitionStep)), ("Documents.RefundDocumentTask", typeof(RefundDocumentStep)));
                till.Run("Brinevex.Pos.Invoices");
                // The documents of the day that the sales history lists (InvoicesViewModel.ShowInvoices).
                var listed = DocumentFacade.Instance.GetDocuments(OrderFacade.Instance.GetCashRegister(), DateTime.Today, DateTime.Today.AddDays(1), true);
                var actions = locator.GetItems<ISalesHistoryPlugin>().ToDictionary(x => x.GetType().Name);

                void Act(string action)
                {
                    actions[action].Document = listed.Single(x => x.Number == sale.Number);
                    PrintWithCapture(service => actions[action].Initialize());
                }

                Act("ReprintPlugin");
                Assert.Contains(Line("Total amount:", "46.00"), printer.Lines);
                Assert.Equal("Invoices", till.Executor.CurrentTask.Name);

                // The refund page with the sale's lines and payments, as it hands them on.
                printer.Lines.Clear();
                Act("RefundPlugin");
                var refundPage = till.Executor.Current;
                Assert.Equal((sale.Number, 2), (refundPage.GetVariable<string>("ReferenceDocumentNumber"), refundPage.GetVariable<Order>("Order").Count));
                refundPage.SetVariable("MarkDocumentPaid", true);
                refundPage.SetVariable("PAYMENTS", sale.Payments.Select(x => new Payment(x.PaymentType, x.Amount)).ToList());
                PrintWithCapture(service => till.Executor.CurrentTask.ChooseTransition(null as string));

                Assert.Contains(Line("Total amount:", "-46.00"), printer.Lines);
                Assert.Equal("Invoices", till.Executor.CurrentTask.Name);
                var refund = till.Documents.GetDocument(till.Query("SELECT Id FROM Document WHERE ReferenceDocumentNumber IS NOT NULL").Single()[0]);
                Assert.Equal(("REF", sale.Number, -46m), (refund.DocumentType.Code, refund.ReferenceDocumentNumber, -refund.Total));
            }
        }

        /// <summary>
        /// A sale's invoice through the print service that the print module registers, with the
        /// e-invoice module started, the module's shipped language file and the sale's document
        /// type's shipped template, each under the name the program opens it by on Windows (where
        /// '\' parts folders).
        /// </summary>
        [Fact]
        public void InvoiceOfASaleIsPrintedWithItsDocumentTypesTemplateAndTheLabels()
        {
            var root = AppContext.BaseDirectory;
            var direction = TranslationService.IsRightToLeft ? "Rtl" : "Ltr";
            var opened = new[] { ("Modules/Brinevex.Pos.Print/Lang/en.lang", @"Modules\Brinevex.Pos.Print\Lang\en.lang"), ($"Templates/{direction}/Invoice.frx", root + $@"\Templates\{direction}\Invoice.frx") };
            Report printed = null;
            Action<LoadedReportPayload> loaded = x => printed = x.Report;
            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Subscribe(loaded);
            try
            {
                foreach (var (shipped, name) in opened)
                {
                    File.Copy(Path.Combine(root, shipped), name, true);
                }
                using (var till = new Till())
                {
                    var sale = Sell(till);
                    new PrintModule().Initialize();
                    EInvoiceQrCodeTests.WithModule(() => BrinevexContainer.Resolve<IPrintService>().PrintInvoice(sale));
                }

                Assert.Equal(opened[1].Item2, printed.FileName);
                Assert.Contains(printed.Dictionary.ChildObjects, x => x.Name == "Labels");
                // The e-invoice QR code under the summary, with the code of the sale.
                var page = (FastReport.ReportPage)printed.Pages[0];
                Assert.Same(page.ReportSummary, printed.FindObject("E_INVOICE_QR_CODE").Parent.Parent);
                Assert.Contains(printed.Dictionary.ChildObjects, x => x.Name == "E_INVOICE_QR_CODE_GENERATED_VALUE");
            }
            finally
            {
                EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Unsubscribe(loaded);
                Array.ForEach(opened, x => File.Delete(x.Item2));
            }
        }

        /// <summary>
        /// The print template resolver plugin of the tests: the shipped template of the name on
        /// this machine, where the program's own paths ('\' parting folders) name no folder.
        /// </summary>
        public class ShippedTemplateResolver : IPrintTemplateFileResolver
        {
            public bool CanResolve(string templateName) => File.Exists(Resolve(templateName));

            public string Resolve(string templateName) => Path.Combine(AppContext.BaseDirectory, "Templates", "Ltr", templateName.Replace('\\', '/') + ".frx");

            public void Initialize()
            {
            }
        }

        /// <summary>
        /// A sale on a till whose template resolvers give the shipped templates, with the print
        /// module started as the program starts it, its shipped language file under the name the
        /// program opens it by on Windows.
        /// </summary>
        private static void WithPrinting(Action<Document> body)
        {
            const string lang = @"Modules\Brinevex.Pos.Print\Lang\en.lang";
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Modules/Brinevex.Pos.Print/Lang/en.lang"), lang, true);
            try
            {
                using (var till = new Till())
                {
                    var sale = Sell(till);
                    var manager = new ModuleManager(new DirectoryModuleCatalog(till.Db.Folder));
                    manager.Catalog.Add(new CatalogItem(typeof(ShippedTemplateResolver).FullName, typeof(ShippedTemplateResolver)) { InitializationType = InitializationType.OnDemand });
                    BrinevexContainer.Register(new ItemsLocator(manager));
                    new PrintModule().Initialize();
                    body(sale);
                }
            }
            finally
            {
                File.Delete(lang);
            }
        }

        /// <summary>
        /// Two cash receipts of a sale on a POS80 printer with the KSA e-invoice module started: the
        /// second is rebuilt from the handler's prepared copy of the first, without the module's
        /// load step, and still holds the QR code that the module fills.
        /// </summary>
        [Fact]
        public void KsaReceiptsPrintedOneAfterAnotherBothHoldTheQrCode()
        {
            var printed = new List<BeforePrintPayload>();
            Action<BeforePrintPayload> before = printed.Add;
            WithPrinting(sale =>
            {
                Configuration<Pos.EInvoice.Ksa.Config>.Instance.PrintDocumentTitle = false;
                var handler = new POS80ReceiptPrinterHandler();
                EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Publish(new SettingsChangedPayload());
                printer.Settings = new PosPrinterSettings { PrinterName = "Counter", NumberOfCopies = 1 };
                EInvoiceQrCodeTests.WithModule(() =>
                {
                    EventAggregator.Instance.GetEvent<BeforePrintEvent>().Subscribe(before);
                    handler.PrintReceipt(sale, printer);
                    handler.PrintReceipt(sale, printer);
                    EventAggregator.Instance.GetEvent<BeforePrintEvent>().Unsubscribe(before);
                });
            });

            Assert.Equal(2, printed.Count);
            Assert.All(printed, x => Assert.True(x.Report.FindObject("E_INVOICE_QR_CODE") is FastReport.Barcode.BarcodeObject && x.Parameters.ContainsKey("E_INVOICE_QR_CODE_GENERATED_VALUE")));
            // The bands that the e-invoice title and the dual currency total go beside (both made
            // with Windows Forms and GDI+ types, which do not load here).
            var page = (FastReport.ReportPage)printed[1].Report.Pages[0];
            Assert.Equal("CompanyDetailsChildBand", page.ReportTitle.Child.Name);
            Assert.IsType<FastReport.DataHeaderBand>(page.FindObject("TotalDataHeader"));
        }

        /// <summary>
        /// A sale's invoice through the print service with the MRP module started and its shipped
        /// partial template: the invoice takes the partial's page header and item data source.
        /// </summary>
        [Fact]
        public void InvoiceWithTheMrpModuleTakesThePartialsPageHeaderAndItemDataSource()
        {
            Report printed = null;
            Action<LoadedReportPayload> loaded = x => printed = x.Report;
            var mrp = new Pos.Mrp.MrpModule();
            WithPrinting(sale =>
            {
                mrp.Initialize();
                EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Subscribe(loaded);
                try
                {
                    BrinevexContainer.Resolve<IPrintService>().PrintInvoice(sale);
                }
                finally
                {
                    EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Unsubscribe(loaded);
                    EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Unsubscribe((Action<LoadedReportPayload>)Delegate.CreateDelegate(typeof(Action<LoadedReportPayload>), mrp, "OnReportLoaded"));
                    EventAggregator.Instance.GetEvent<BeforePrintEvent>().Unsubscribe((Action<BeforePrintPayload>)Delegate.CreateDelegate(typeof(Action<BeforePrintPayload>), mrp, "OnBeforePrint"));
                }
            });

            var page = (FastReport.ReportPage)printed.Pages[0];
            Assert.Equal("PageHeader1", page.PageHeader.Name);
            Assert.Equal("MrpItems", ((FastReport.DataBand)printed.FindObject("Data1")).DataSource.Name);
        }

        [Fact]
        public void TextPrinterWithoutPrinterNameRefusesToStartAJob()
        {
            var error = Assert.Throws<ArgumentException>(() => new GenericTextPrinter(new PosPrinterSettings()).Print("text"));
            Assert.Equal("Printer name is not specified.", error.Message);
        }
    }
}
