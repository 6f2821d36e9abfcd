using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Services;
using Xunit;

namespace Brinevex.Tests.Print
{
    /// <summary>
    /// Answers an interface's calls by method name; used for the services the print service reads.
    /// </summary>
    public class ServiceStub : DispatchProxy
    {
        private Func<string, object> answer;

        public static T Of<T>(Func<string, object> answer)
        {
            var proxy = Create<T, ServiceStub>();
            ((ServiceStub)(object)proxy).answer = answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args) => answer(method.Name);
    }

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

    public class ReceiptPrintingTests
    {
        private const int Width = 32;
        private static readonly TextCapturePrinter printer = new TextCapturePrinter();
        private static readonly Customer walkIn = new Customer { Id = 1L, Name = "Walk-in" };

        public ReceiptPrintingTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.Total"] = "Total";
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.Tax"] = "Tax";
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.TotalAmount"] = "Total amount";
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.Customer"] = "Customer";
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.Address"] = "Address";
            TranslationService.LanguageDictionary["Invoices.Documents.Print.CashReceipt.ReceiptNumber"] = "Receipt";

            var settings = new PosPrinterSettings { PrinterName = "Counter", PaperWidth = Width, NumberOfCopies = 1 };
            BrinevexContainer.Register(ServiceStub.Of<IPrinterProviderService>(name => name == "GetPosPrinter" ? settings
                : (object)new PosPrinterSelection { Key = "Service", PrinterName = "Counter", IsEnabled = true }));
            BrinevexContainer.Register(ServiceStub.Of<ICompanyService>(_ => new Company { Name = "Corner Shop", StreetName = "Main street", City = "Split", TaxNumber = "HR-1" }));
            BrinevexContainer.Register(ServiceStub.Of<ICustomerService>(_ => walkIn));
            BrinevexContainer.Register(ServiceStub.Of<IDocumentService>(_ => "R-7"));
            BrinevexContainer.Register(ServiceStub.Of<ITemplateService>(_ => "%STREET_NAME%, %CITY%"));
            new CustomerFacade();
            new DocumentFacade();
            printer.Lines.Clear();
        }

        private static Document PaidDocument(Customer customer, decimal sign)
        {
            var document = new Document { Number = "7", Customer = customer, PaidStatus = PaidStatus.Paid };
            document.Items.Add(new DocumentItem { Product = new Product { Name = "Tea" }, Quantity = 2 * sign, Price = 11m, Taxes = new TaxList(new[] { new Tax { Id = 1L, Rate = 10 } }) });
            document.Items.Add(new DocumentItem { Product = new Product { Name = "Cake" }, Quantity = 1 * sign, Price = 24m, Taxes = new TaxList(new[] { new Tax { Id = 2L, Rate = 20 } }) });
            document.Total = document.Items.Sum(x => x.Total);
            document.Payments.Add(new Payment(new PaymentType("Cash"), document.Total));
            return document;
        }

        private static string Line(string left, string right) => left + new string(' ', Width - left.Length - right.Length) + right;

        private static void PrintWithCapture(Action<PrintService> print)
        {
            // The lookup event is how a module hands its own printer to PrinterFactory.
            Action<PosPrinterLookupEventArgs> lookup = e => { e.Printer = printer; e.IsHandled = true; };
            EventAggregator.Instance.GetEvent<PosPrinterLookupEvent>().Subscribe(lookup);

            try
            {
                print(new PrintService());
            }
            finally
            {
                EventAggregator.Instance.GetEvent<PosPrinterLookupEvent>().Unsubscribe(lookup);
            }
        }

        [Fact]
        public void CashReceiptOfPaidDocumentListsHeaderItemsTaxesAndTotal()
        {
            PrintWithCapture(service => service.PrintCashReceipt(PaidDocument(new Customer { Id = 5L, Name = "Ann Lee", TaxNumber = "C-9" }, 1)));

            var lines = printer.Lines;
            Assert.Equal("Corner Shop", lines[0]);
            Assert.Contains("Address: Main street, Split", lines);
            Assert.Contains("Receipt: R-7", lines);
            Assert.Contains("Customer: Ann Lee", lines);
            Assert.Equal(new[] { "Tea", Line("2 *", "11.00"), "Cake", Line("1 *", "24.00") }, lines.SkipWhile(x => x != "Tea").Take(4));
            Assert.Contains(Line("Total:", "40.00"), lines);
            Assert.Contains(Line("Tax:", "6.00"), lines);
            Assert.Contains(Line("Total amount:", "46.00"), lines);
            Assert.True(printer.JobEnded);
        }

        [Fact]
        public void RefundPrintsReturnedQuantitiesAsPositiveAndLeavesTheWalkInCustomerOff()
        {
            PrintWithCapture(service => service.PrintRefund(PaidDocument(walkIn, -1)));

            var lines = printer.Lines;
            Assert.DoesNotContain(lines, x => x.StartsWith("Customer:"));
            Assert.Equal(new[] { "Tea", Line("2 *11.00", "22.00"), "Cake", Line("1 *24.00", "24.00") }, lines.SkipWhile(x => x != "Tea").Take(4));
            Assert.Contains(Line("Total:", "40.00"), lines);
            Assert.Contains(Line("Tax:", "6.00"), lines);
            Assert.Contains(Line("Total amount:", "46.00"), lines);
        }

        [Fact]
        public void TextPrinterWithoutPrinterNameRefusesToStartAJob()
        {
            var error = Assert.Throws<ArgumentException>(() => new GenericTextPrinter(new PosPrinterSettings()).Print("text"));

            Assert.Equal("Printer name is not specified.", error.Message);
        }
    }
}
