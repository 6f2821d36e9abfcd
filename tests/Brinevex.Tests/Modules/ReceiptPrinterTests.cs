using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.ViewModels;
using Brinevex.Pos.ReceiptPrinter;
using Brinevex.Pos.ReceiptPrinter.Handlers;
using Brinevex.Pos.ReceiptPrinter.Services;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class ReceiptPrinterTests
    {
        private class TestCatalog : ModuleCatalog
        {
            public override void Initialize()
            {
            }
        }

        /// <summary>
        /// The system's printers as the spooler stand-in has them: the receipt printer's file.
        /// </summary>
        public class Spooler : IPrinterProvider
        {
            public static string Device;

            public IEnumerable<string> Printers => new[] { Device };

            public void Initialize()
            {
            }
        }

        /// <summary>
        /// The receipt printer module on a till: its service registered as the module registers
        /// it, its ESC/POS handler found by PrinterHandlerFactory, and the receipt printer chosen
        /// on the print settings page. The printer is a file that the spooler stand-in writes.
        /// </summary>
        private sealed class ReceiptPrinter : IDisposable
        {
            private static readonly FieldInfo Handlers = typeof(PrinterHandlerFactory).GetField("_receiptHandlers", BindingFlags.NonPublic | BindingFlags.Static);
            private readonly ReceiptPrinterService service = new ReceiptPrinterService();
            private readonly PrintSettingsViewModel page;

            public ReceiptPrinter(Till till, Action<PosPrinterSettings> settings)
            {
                var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                culture.NumberFormat.CurrencySymbol = "$";
                CultureInfo.CurrentCulture = culture;

                Device = Spooler.Device = Path.Combine(till.Db.Folder, "receipt-printer");
                var catalog = new TestCatalog();
                catalog.Add(new CatalogItem("EscPos", typeof(EscPosReceiptPrinterHandler)));
                catalog.Add(new CatalogItem("Spooler", typeof(Spooler)));
                BrinevexContainer.Register(new ItemsLocator(new ModuleManager(catalog)));

                // The module's row of the print settings page, initialized as the page shows it:
                // the printer chosen from those the page lists and switched on, then saved as the
                // page saves it; the printer's settings edited in its flyout and saved by the page.
                page = new PrintSettingsViewModel();
                var row = new GenericFiscalPrinterProvider();
                row.Initialize();
                var selection = row.Configuration.Selection;
                (selection.PrinterName, selection.IsEnabled) = (page.Printers.Single(), true);
                BrinevexContainer.Resolve<IPrinterProviderService>().SaveSelection(selection);
                page.Configuration = row.Configuration;
                (page.PrinterSettings.PrinterType, page.PrinterSettings.PaperWidth) = (PosPrinterType.EscPos, 32);
                settings(page.PrinterSettings);
                page.Save();
                BrinevexContainer.Resolve<ICompanyService>().Save(new Company { Name = "Corner Shop", TaxNumber = "HR-1", Country = new Country { Name = "Croatia", Code = "HR" } });

                Handlers.SetValue(null, null);
                BrinevexContainer.Register<IFiscalPrinterService>(service);
            }

            public string Device { get; }

            /// <summary>
            /// What the printer got, one character a byte.
            /// </summary>
            public string Sent => File.Exists(Device) ? Encoding.Latin1.GetString(File.ReadAllBytes(Device)) : string.Empty;

            public void Dispose()
            {
                page.Dispose();
                typeof(PrinterFactory).GetMethod("ClearCache", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Handlers.SetValue(null, null);

                // The service prints every later receipt and refund while it listens.
                EventAggregator.Instance.GetEvent<PrintDocumentEvent>().Unsubscribe((Action<PrintDocumentPayload>)Delegate.CreateDelegate(typeof(Action<PrintDocumentPayload>), service, "OnPrintReceipt"));
                EventAggregator.Instance.GetEvent<PrintRefundEvent>().Unsubscribe((Action<PrintDocumentPayload>)Delegate.CreateDelegate(typeof(Action<PrintDocumentPayload>), service, "OnPrintRefund"));
            }
        }

        [Fact]
        public void PaidOrderWithADiscountAndTwoTaxesReachesThePrinterAsTextCutAndDrawerKick()
        {
            foreach (var key in new[] { "Number", "User", "OrderNumber", "ItemsCount", "Discount", "Subtotal", "Tax", "Total", "PaidAmount", "TotalSavings", "Company.TaxNumber" })
            {
                TranslationService.LanguageDictionary["ReceiptPrinter.Receipt." + key] = key.Split('.').Last();
            }
            using (var till = new Till())
            using (var printer = new ReceiptPrinter(till, x => (x.IsFormattingEnabled, x.CutPaper, x.OpenCashDrawer, x.CashDrawerCommand) = (true, true, true, "27,112,0,50,50")))
            {
                var cash = new PaymentType { Name = "Cash", MarkAsPaid = true, IsFiscal = true, OpenCashDrawer = true };
                till.Documents.SavePaymentType(cash);
                var order = till.NewOrder();
                till.Add(order, till.Product("Tea", 11m, 10), 2);
                till.Add(order, till.Product("Cake", 24m, 20), 1);
                order.Discount = new Discount(10m, DiscountType.Percent, DiscountApplyRule.AfterTax);

                // The end of Brinevex.Pos.Payment.wf past its views: the document, the cash
                // drawer, then the receipt.
                var payment = Flow.Add("ReceiptPrinter.Payment", ("Brinevex.Pos.Common.dll", "Brinevex.Pos.Common.Tasks.Documents.DocumentWorkflowRunner"),
                    ("Brinevex.Pos.Print.dll", "Brinevex.Pos.Print.Tasks.OpenCashDrawerTask"), ("Brinevex.Pos.Common.dll", "Brinevex.Pos.Common.Tasks.Payments.PrintFiscalReceipt"));
                Assert.False(Flow.Run(till, payment, ("Order", order), ("PAYMENTS", new[] { new Payment(cash, 41.4m) }.ToList())).IsCanceled);

                // The drawer kick comes first, as the payment workflow opens the drawer before it
                // prints; each chunk starts with ESC @, the shop's name is centered (ESC a 1) in
                // bold double size (ESC ! 0x38), the total in bold double size, and the job ends
                // with a feed and the cut (ESC i).
                var sent = printer.Sent;
                Assert.StartsWith("\u001b@\u001bp\0" + "22\u001b@", sent);
                Assert.Contains("\u001b@\u001ba\u0001\u001b!8\nCorner Shop\n", sent);
                Assert.Contains("\u001b@\u001ba\0\u001b!8" + Line("Total:", "$41.40") + "\n", sent);
                Assert.EndsWith("\u001b@\n\u001bi", sent);

                var lines = sent.Split('\n');
                Assert.Contains("Number: " + till.Query("SELECT Number FROM Document").Single()[0], lines);
                Assert.Equal(new[] { "Tea (T10)", Line("2 x $11.00", "$22.00"), "Cake (T20)", Line("1 x $24.00", "$24.00") }, lines.SkipWhile(x => x != "Tea (T10)").Take(4));
                Assert.Contains(Line("Discount(10%):", "-$4.60"), lines);
                Assert.Equal(new[] { Line("Subtotal:", "$36.00"), Line("Tax 10%:", "$1.80"), Line("Tax 20%:", "$3.60") }, lines.SkipWhile(x => !x.StartsWith("Subtotal")).Take(3));
                Assert.Contains(Line("Cash:", "$41.40"), lines);
            }
        }

        /// <summary>
        /// The cash drawer tab of the print settings page, open on the receipt printer's row: its
        /// Test sends the command typed into it to the printer chosen on that row.
        /// </summary>
        [Fact]
        public void CashDrawerTestOnThePrintSettingsPageSendsItsCommandToTheReceiptPrinter()
        {
            using (var till = new Till())
            using (var printer = new ReceiptPrinter(till, x => { }))
            {
                EventAggregator.Instance.GetEvent<TestPrinterCommandEvent>().Publish("27,112,0,50,50");
                Assert.Equal("\u001b@\u001bp\0" + "22", printer.Sent);
            }
        }

        /// <summary>
        /// The fiscal steps of Brinevex.Pos.BusinessDay.Close.wf, with the reports chosen as the
        /// selection dialog of CloseFiscalDay hands them on, run on the receipt printer's service,
        /// the program's fiscal printer service; then the day closes.
        /// </summary>
        [Fact]
        public void DayCloseRunsItsFiscalStepsOnTheFiscalPrinterBeforeTheDayCloses()
        {
            TranslationService.LanguageDictionary["ReceiptPrinter.DailyReport.Items"] = "ITEMS";
            TranslationService.LanguageDictionary["ReceiptPrinter.DailyReport.Items.Products"] = "PRODUCTS";
            TranslationService.LanguageDictionary["ReceiptPrinter.DailyReport.Items.ReportNumber"] = "Z report";
            using (var till = new Till())
            using (var printer = new ReceiptPrinter(till, x => x.CutPaper = true))
            {
                var cash = new PaymentType { Name = "Cash", MarkAsPaid = true, IsFiscal = true };
                till.Documents.SavePaymentType(cash);
                var order = till.NewOrder();
                till.Add(order, till.Product("Tea", 11m, 10), 2);
                till.Pay(order, new Payment(cash, 22m));

                const string FiscalPrinter = "Modules/Brinevex.Pos.FiscalPrinter/Brinevex.Pos.FiscalPrinter.dll";
                var close = Flow.Add("FiscalPrinter.BusinessDay.Close", (FiscalPrinter, "Brinevex.Pos.FiscalPrinter.Tasks.Reports.PrintItemsReport"),
                    (FiscalPrinter, "Brinevex.Pos.FiscalPrinter.Tasks.Reports.PrintPaymentsReport"), (FiscalPrinter, "Brinevex.Pos.FiscalPrinter.Tasks.Reports.PrintDailyReport"),
                    ("Brinevex.Pos.Common.dll", "Brinevex.Pos.Common.Tasks.BusinessDay.CloseDay"));
                Assert.False(Flow.Run(till, close, ("PRINT_ITEMS_REPORT", true), ("PRINT_PAYMENTS_REPORT", true), ("PRINT_DAILY_REPORT", true)).IsCanceled);

                // The items report is labelled with the Z report that closes this period. The X and
                // Z reports go through the handler's PrintXZReport, whose error path names the WPF
                // dispatcher, so they cannot be read here.
                var lines = printer.Sent.Split('\n');
                Assert.Contains("\u001b@\u001b@\u001ba\u0001\u001b!8ITEMS", lines);
                Assert.Contains(Line("Z report", "1"), lines);
                Assert.Equal(Line("Tea", "2"), lines.SkipWhile(x => x != "PRODUCTS").ElementAt(2));
                Assert.Equal(1, new CashRegisterService(till.Db.File).GetLastZReportNumber());
            }
        }

        /// <summary>
        /// The receipt settings page's decimal places and, on its captions tab (the same view
        /// model), the customer's tax number caption switched off, saved by the page: a receipt
        /// printed afterwards, as the program reprints one, shows amounts without decimals and the
        /// customer's tax number without its caption.
        /// </summary>
        [Fact]
        public void DecimalPlacesAndACustomerCaptionSavedOnTheReceiptSettingsChangeThePrintedReceipt()
        {
            var stored = (Pos.ReceiptPrinter.Config)Configuration<Pos.ReceiptPrinter.Config>.Instance.Clone();
            try
            {
                using (var till = new Till())
                using (var printer = new ReceiptPrinter(till, x => { }))
                {
                    var page = new Pos.ReceiptPrinter.ViewModels.SettingsViewModel();
                    (page.ConfigInstance.DecimalPlaces, page.ConfigInstance.CustomerDetails.TaxNumberLabel) = (0, false);
                    Assert.True(Configuration<Pos.ReceiptPrinter.Config>.Instance.CustomerDetails.TaxNumberLabel, "The page edits a copy until it saves.");
                    page.Save();

                    var customer = new Customer { Name = "Acme", TaxNumber = "HR-9", IsCustomer = true };
                    new CustomerService(till.Db.File).Save(customer);
                    var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
                    till.Documents.SavePaymentType(cash);
                    var order = till.NewOrder();
                    order.Customer = customer;
                    till.Add(order, till.Product("Tea", 11.4m), 1);
                    EventAggregator.Instance.GetEvent<PrintDocumentEvent>().Publish(new PrintDocumentPayload(till.Pay(order, new Payment(cash, 11.4m))));

                    var lines = printer.Sent.Split('\n');
                    Assert.Contains(Line("1 x $11", "$11"), lines);
                    Assert.Contains("HR-9", lines);
                }
            }
            finally
            {
                stored.Save();
                stored.Reload();
            }
        }

        /// <summary>
        /// A refund made up of a returned line only (its quantity negative), stored and sent
        /// through the refund print event, is printed.
        /// </summary>
        [Fact]
        public void RefundOfAReturnedLineOnlyIsPrinted()
        {
            using (var till = new Till())
            using (var printer = new ReceiptPrinter(till, x => { }))
            {
                var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
                till.Documents.SavePaymentType(cash);
                var tea = till.Product("Tea", 11m, 10);
                var order = new Order { User = till.User };
                order.Add(new OrderItem { Product = tea, Quantity = -1, Price = tea.Price, Taxes = new TaxList(tea.Taxes) });
                var context = till.Run(Till.Chain("ReceiptPrinter.Refund", typeof(RefundDocumentStep).FullName), ("Order", order), ("PAYMENTS", new[] { new Payment(cash, -11m) }.ToList()));
                EventAggregator.Instance.GetEvent<PrintRefundEvent>().Publish(new PrintDocumentPayload(context.GetVariable<Document>("Document")));

                Assert.Contains(printer.Sent.Split('\n'), x => x.StartsWith("Tea"));
            }
        }

        /// <summary>
        /// The module's IMoneyRoundPlugin rounds to the receipt printer's decimal places, half to
        /// even.
        /// </summary>
        [Fact]
        public void MoneyRoundingOfATotalFollowsTheReceiptPrintersDecimalPlaces()
        {
            var config = Configuration<Pos.ReceiptPrinter.Config>.Instance;
            var places = config.DecimalPlaces;
            try
            {
                var round = new MoneyRoundPlugin();
                Assert.Equal((41.46m, 41.44m), (round.ToRoundPrice(41.455m), round.ToRoundPrice(41.445m)));
                config.DecimalPlaces = 0;
                Assert.Equal((42m, 42m, -42m), (round.ToRoundPrice(41.5m), round.ToRoundPrice(42.5m), round.ToRoundPrice(-41.6m)));
            }
            finally
            {
                config.DecimalPlaces = places;
            }
        }

        private static string Line(string left, string right) => left + new string(' ', 32 - left.Length - right.Length) + right;
    }
}
