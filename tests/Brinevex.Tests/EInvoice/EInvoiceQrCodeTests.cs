/*
 * Tests the e-invoice module by publishing the same two events the print service publishes:
 * ReportLoadedEvent, then BeforePrintEvent. The QR value the module puts into the print parameters
 * is decoded with Decode. WithModule initializes a module and afterwards removes its handlers from
 * the process-wide event aggregator, so later publishes in other tests do not reach it. A separate
 * test checks when the module's document plugin makes a document read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.EInvoice.Ksa;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Print;
using Config = Brinevex.Pos.EInvoice.Ksa.Config;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Tests.Storage;
using Report = FastReport.Report;
using Xunit;

namespace Brinevex.Tests.EInvoice
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, which these tests need because they
    /// share singletons such as the event aggregator and the configuration instances.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class EInvoiceQrCodeTests
    {
        /// <summary>
        /// Reads the tag-length-value entries of the Base64 text (one-byte tags and lengths).
        /// </summary>
        private static Dictionary<int, string> Decode(string base64)
        {
            var bytes = Convert.FromBase64String(base64);
            var fields = new Dictionary<int, string>();
            // The index advances past the tag byte, the length byte and the value. For example,
            // bytes 01 03 x y z 02 … give tag 1 with "xyz", and the next tag starts at index 5. A
            // repeated tag makes Add throw, and a length that runs past the end makes GetString
            // throw.
            for (int i = 0; i < bytes.Length; i += 2 + bytes[i + 1])
            {
                fields.Add(bytes[i], Encoding.UTF8.GetString(bytes, i + 2, bytes[i + 1]));
            }
            return fields;
        }

        /// <summary>
        /// Runs the body with the module initialized as the program starts it, then takes its two
        /// print handlers off the events again.
        /// </summary>
        internal static void WithModule(Action body)
        {
            var module = new EInvoiceModule();
            module.Initialize();
            try
            {
                body();
            }
            finally
            {
                // Unsubscribe needs a delegate equal to the one subscribed. A delegate built on
                // the same instance and method compares equal, so the handlers are found by method
                // name.
                EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Unsubscribe((Action<LoadedReportPayload>)Delegate.CreateDelegate(typeof(Action<LoadedReportPayload>), module, "OnReportLoaded"));
                EventAggregator.Instance.GetEvent<BeforePrintEvent>().Unsubscribe((Action<BeforePrintPayload>)Delegate.CreateDelegate(typeof(Action<BeforePrintPayload>), module, "OnBeforePrintReceipt"));
            }
        }

        [Fact]
        public void ReceiptOfASaleCarriesTheQrCodeOfSellerTaxNumberTimeTotalAndTax()
        {
            // Invariant culture makes the expected date and amount strings, and the parsing of the
            // tax, stable.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            using (var till = new Till())
            {
                BrinevexContainer.Resolve<ICompanyService>().Save(new Company { Name = "متجر الزاوية", TaxNumber = "310122393500003", Country = new Country { Name = "Saudi Arabia", Code = "SA" } });
                var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
                till.Documents.SavePaymentType(cash);
                var order = till.NewOrder();
                // The third argument is the tax rate. The price of 23 includes 15 percent, so the
                // net is 20 and the tax is 3, which the assertion at 310 expects.
                till.Add(order, till.Product("Tea", 23m, 15), 1);
                var sale = till.Pay(order, new Payment(cash, 23m));

                // The module as the program starts it, then the receipt template's two events as the
                // print service publishes them; the title text object takes Windows Forms types, so it
                // is left off.
                Configuration<Config>.Instance.PrintDocumentTitle = false;
                WithModule(() =>
                {
                    // A one-page template is enough: the barcode found at 301 is not in it, so it
                    // comes from the module's handlers.
                    var template = Path.Combine(till.Db.Folder, "Receipt.frx");
                    File.WriteAllText(template, "<Report><ReportPage /></Report>");
                    using (var report = Report.FromFile(template))
                    {
                        var page = (FastReport.ReportPage)report.Pages[0];
                        (page.PaperWidth, page.LeftMargin, page.RightMargin) = (50, 5, 5);
                        var parameters = new Dictionary<string, object>();
                        // ReportLoaded is published before BeforePrint, in the order the print
                        // service uses.
                        EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Publish(new LoadedReportPayload(template, report));
                        EventAggregator.Instance.GetEvent<BeforePrintEvent>().Publish(new BeforePrintPayload { Document = sale, Parameters = parameters, Report = report });

                        var barcode = (FastReport.Barcode.BarcodeObject)report.FindObject("E_INVOICE_QR_CODE");
                        Assert.True(barcode.Visible);
                        // With no printer, the receipt's code spans the page's paper less both
                        // margins and 2 mm: 50 - 5 - 5 - 2 = 38 mm.
                        Assert.Equal(38 * FastReport.Utils.Units.Millimeters, barcode.Width, 2);
                        // The generated value is Base64 text of the tag-length-value entries.
                        var value = (string)parameters["E_INVOICE_QR_CODE_GENERATED_VALUE"];
                        var fields = Decode(value);
                        // Tags 1 to 4 carry the seller name, the tax number, the creation time to
                        // the second and the total. The total is formatted "23", not "23.00".
                        Assert.Equal(new[] { "متجر الزاوية", "310122393500003", sale.DateCreated.ToString("yyyy-MM-ddTHH:mm:ss"), "23" }, new[] { fields[1], fields[2], fields[3], fields[4] });
                        // The tax as the document's unrounded tax summary gives it.
                        Assert.Equal(3, double.Parse(fields[5], CultureInfo.InvariantCulture), 6);
                        // Exactly five tags, so nothing beyond the tax is added.
                        Assert.Equal(5, fields.Count);

                        // Under Saudi Arabic, whose calendar is Umm al-Qura and decimal separator
                        // "٫", the code still carries the Gregorian time and invariant amounts.
                        CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
                        parameters = new Dictionary<string, object>();
                        // An unsaved document with only a date and a total. The hour 13 shows that
                        // the time is written on a 24-hour clock.
                        var document = new Document { DateCreated = new DateTime(2026, 5, 4, 13, 2, 3), Total = 11.5m };
                        EventAggregator.Instance.GetEvent<BeforePrintEvent>().Publish(new BeforePrintPayload { Document = document, Parameters = parameters, Report = report });
                        // Restored before the assertions, so the Arabic culture does not leak into
                        // them or into later tests.
                        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                        fields = Decode((string)parameters["E_INVOICE_QR_CODE_GENERATED_VALUE"]);
                        Assert.Equal(new[] { "2026-05-04T13:02:03", "11.5" }, new[] { fields[3], fields[4] });
                    }
                });
            }
        }

        [Fact]
        public void QrCodeOfASellerNameOverItsLimitIsHiddenAndReported()
        {
            using (var till = new Till())
            {
                // The tax number is kept minimal so that only the name breaks the limit.
                BrinevexContainer.Resolve<ICompanyService>().Save(new Company { Name = new string('م', 65), TaxNumber = "1", Country = new Country { Name = "Saudi Arabia", Code = "SA" } });
                Configuration<Config>.Instance.PrintDocumentTitle = false;
                // Collects every notification shown, so the test can require exactly one error.
                var errors = new List<Notification>();
                Action<Notification> shown = errors.Add;
                EventAggregator.Instance.GetEvent<Pos.Common.Events.NotificationEvent>().Subscribe(shown);
                try
                {
                    WithModule(() =>
                    {
                        var template = Path.Combine(till.Db.Folder, "Receipt.frx");
                        File.WriteAllText(template, "<Report><ReportPage /></Report>");
                        using (var report = Report.FromFile(template))
                        {
                            var parameters = new Dictionary<string, object>();
                            EventAggregator.Instance.GetEvent<ReportLoadedEvent>().Publish(new LoadedReportPayload(template, report));
                            // Only the total is set, since the failure comes from the seller name.
                            EventAggregator.Instance.GetEvent<BeforePrintEvent>().Publish(new BeforePrintPayload { Document = new Document { Total = 1 }, Parameters = parameters, Report = report });

                            // 130 bytes of UTF-8: over the 128 that the code takes.
                            Assert.False(((FastReport.Barcode.BarcodeObject)report.FindObject("E_INVOICE_QR_CODE")).Visible);
                            Assert.Equal(NotificationMessageType.Error, Assert.Single(errors).Type);
                            // The value is still put in the parameters even though the code is
                            // hidden.
                            Assert.True(parameters.ContainsKey("E_INVOICE_QR_CODE_GENERATED_VALUE"));
                        }
                    });
                }
                finally
                {
                    // Removed in finally so this list does not keep collecting notifications from
                    // later tests.
                    EventAggregator.Instance.GetEvent<Pos.Common.Events.NotificationEvent>().Unsubscribe(shown);
                }
            }
        }

        [Fact]
        public void StoredSalesAndRefundsAreReadOnlyAndOtherDocumentsAreNot()
        {
            // Each assignment re-evaluates the plugin.
            var plugin = new EInvoiceDocumentEditPlugin();
            // No Id and code 200 leaves the document editable.
            plugin.Document = new Document { DocumentType = new DocumentType { Code = "200" } };
            Assert.False(plugin.IsReadOnly);
            // A stored document (Id 1) with code 220 is read-only and carries a notification.
            plugin.Document = new Document { Id = 1, DocumentType = new DocumentType { Code = "220" } };
            Assert.True(plugin.IsReadOnly);
            Assert.NotNull(plugin.Notification);
            // Code 300 with an Id stays editable, and the notification from the previous document
            // is cleared.
            plugin.Document = new Document { Id = 2, DocumentType = new DocumentType { Code = "300" } };
            Assert.False(plugin.IsReadOnly);
            Assert.Null(plugin.Notification);
        }
    }
}
