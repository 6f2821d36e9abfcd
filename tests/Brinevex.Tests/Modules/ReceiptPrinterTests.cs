using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.ReceiptPrinter;
using Brinevex.Pos.ReceiptPrinter.Handlers;
using Brinevex.Pos.ReceiptPrinter.Services;
using Brinevex.Tests.Storage;
using Brinevex.Workflow;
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
        /// The end of Brinevex.Pos.Payment.wf past its views: the document, the cash drawer, then
        /// the receipt; each task's way on leads to the next one.
        /// </summary>
        private static string PaymentEnd()
        {
            var tasks = new[] { ("Brinevex.Pos.Common", "Brinevex.Pos.Common.Tasks.Documents.DocumentWorkflowRunner"), ("Brinevex.Pos.Print", "Brinevex.Pos.Print.Tasks.OpenCashDrawerTask"), ("Brinevex.Pos.Common", "Brinevex.Pos.Common.Tasks.Payments.PrintFiscalReceipt") };
            var id = Enumerable.Range(0, tasks.Length + 3).Select(x => Guid.NewGuid().ToString()).ToList();
            string To(string type, string name, int target) => $"<{type} id=\"{Guid.NewGuid()}\" name=\"{name}\"><Target>{id[target]}</Target></{type}>";
            var xml = $"<Workflow><Name>ReceiptPrinter.Payment</Name><Tasks><StartTask id=\"{id[0]}\" name=\"Start\"><Transitions>{To("DefaultTransition", "Next", 1)}</Transitions></StartTask>";
            for (int i = 1; i <= tasks.Length; i++)
            {
                xml += $"<ExternalTask id=\"{id[i]}\" name=\"{i}\"><AssemblyName>{tasks[i - 1].Item1}.dll</AssemblyName><ClassName>{tasks[i - 1].Item2}</ClassName><Transitions>" +
                    To("DefaultTransition", "Next", i + 1) + To("Next", "Success", i + 1) + To("ErrorTransition", "Error", tasks.Length + 2) + To("Cancel", "Cancel", tasks.Length + 2) + "</Transitions></ExternalTask>";
            }
            xml += $"<EndTask id=\"{id[tasks.Length + 1]}\" name=\"End\" /><AbortTask id=\"{id[tasks.Length + 2]}\" name=\"Abort\" /></Tasks></Workflow>";
            var document = new XmlDocument();
            document.LoadXml(xml);
            WorkflowManager.Add("ReceiptPrinter.Payment", document);
            return "ReceiptPrinter.Payment";
        }

        [Fact]
        public void PaidOrderWithADiscountAndTwoTaxesReachesThePrinterAsTextCutAndDrawerKick()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.CurrencySymbol = "$";
            CultureInfo.CurrentCulture = culture;
            foreach (var key in new[] { "Number", "User", "OrderNumber", "ItemsCount", "Discount", "Subtotal", "Tax", "Total", "PaidAmount", "TotalSavings", "Company.TaxNumber" })
            {
                TranslationService.LanguageDictionary["ReceiptPrinter.Receipt." + key] = key.Split('.').Last();
            }
            using (var till = new Till())
            {
                // The receipt printer as the settings screen stores it; the printer is a file
                // that the spooler stand-in writes.
                var device = Path.Combine(till.Db.Folder, "receipt-printer");
                var printers = BrinevexContainer.Resolve<IPrinterProviderService>();
                var selection = new PosPrinterSelection { Key = "ReceiptPrinter", PrinterName = device, IsEnabled = true };
                printers.SaveSelection(selection);
                printers.Save(selection, new PosPrinterSettings { PrinterType = PosPrinterType.EscPos, PaperWidth = 32, NumberOfCopies = 1, IsFormattingEnabled = true, CutPaper = true, OpenCashDrawer = true, CashDrawerCommand = "27,112,0,50,50" });
                BrinevexContainer.Resolve<ICompanyService>().Save(new Company { Name = "Corner Shop", TaxNumber = "HR-1", Country = new Country { Name = "Croatia", Code = "HR" } });

                var catalog = new TestCatalog();
                catalog.Add(new CatalogItem("EscPos", typeof(EscPosReceiptPrinterHandler)));
                BrinevexContainer.Register(new ItemsLocator(new ModuleManager(catalog)));
                var service = new ReceiptPrinterService();
                BrinevexContainer.Register<IFiscalPrinterService>(service);

                var cash = new PaymentType { Name = "Cash", MarkAsPaid = true, IsFiscal = true, OpenCashDrawer = true };
                till.Documents.SavePaymentType(cash);
                var order = till.NewOrder();
                till.Add(order, till.Product("Tea", 11m, 10), 2);
                till.Add(order, till.Product("Cake", 24m, 20), 1);
                order.Discount = new Discount(10m, DiscountType.Percent, DiscountApplyRule.AfterTax);

                // The handlers that PrinterHandlerFactory keeps are read again from this catalog.
                var handlers = typeof(PrinterHandlerFactory).GetField("_receiptHandlers", BindingFlags.NonPublic | BindingFlags.Static);
                handlers.SetValue(null, null);
                try
                {
                    var run = till.Run(PaymentEnd(), ("Order", order), ("PAYMENTS", new[] { new Payment(cash, 41.4m) }.ToList()));
                    Assert.False(run.IsCanceled);
                }
                finally
                {
                    typeof(PrinterFactory).GetMethod("ClearCache", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    handlers.SetValue(null, null);

                    // The service prints every later receipt and refund while it listens.
                    EventAggregator.Instance.GetEvent<PrintDocumentEvent>().Unsubscribe((Action<PrintDocumentPayload>)Delegate.CreateDelegate(typeof(Action<PrintDocumentPayload>), service, "OnPrintReceipt"));
                    EventAggregator.Instance.GetEvent<PrintRefundEvent>().Unsubscribe((Action<PrintDocumentPayload>)Delegate.CreateDelegate(typeof(Action<PrintDocumentPayload>), service, "OnPrintRefund"));
                }

                // The drawer kick comes first, as the payment workflow opens the drawer before it
                // prints; each chunk starts with ESC @, the shop's name is centered (ESC a 1) in
                // bold double size (ESC ! 0x38), the total in bold double size, and the job ends
                // with a feed and the cut (ESC i).
                var sent = Encoding.Latin1.GetString(File.ReadAllBytes(device));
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
