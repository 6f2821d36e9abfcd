/*
 * Exercises DocumentService and the Z report on a fresh database in each test. Cash sales are
 * inserted through the Sale helper and read back by id, by product, by shift, by sales counter and
 * by business-day report.
 */
using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    public class DocumentServiceTests
    {
        [Fact]
        public void SaleIsNumberedStoredAndFoundAndItsDeletionGivesTheNumberBack()
        {
            using (var db = new LiteDatabase())
            {
                var product = new Product { Name = "Water", Price = 1.5m };
                new ProductService(db.File).Save(product);
                var sale = new Sale(db.File);

                var document = sale.Insert(product, 2);

                var stored = sale.Service.GetDocument(document.Id);
                Assert.Equal(document.Number, stored.Number);
                Assert.Equal(2m, stored.Items.Single().Quantity);
                Assert.Equal(3m, stored.Payments.Single().Amount);
                Assert.Single(sale.Service.GetDocuments(new DocumentSearchParameters { Product = product }));
                // 1L is the user id that Sale puts on every document, and the shift total is 2 ×
                // 1.5 = 3.
                Assert.Equal(3m, sale.Service.GetShiftReport(1L).Total);
                // The default sales counter moves to 1 with the sale and back to 0 once the sale
                // is deleted, so that number is given back.
                Assert.Equal(1, sale.Service.GetDefaultSalesDocumentCounter());

                sale.Service.DeleteDocument(stored);

                Assert.Null(sale.Service.GetDocument(document.Id));
                Assert.Equal(0, sale.Service.GetDefaultSalesDocumentCounter());
            }
        }

        [Fact]
        public void ClosingTheRegisterPutsTheDaysSalesIntoItsZReport()
        {
            using (var db = new LiteDatabase())
            {
                var product = new Product { Name = "Water", Price = 2m };
                new ProductService(db.File).Save(product);
                var sale = new Sale(db.File);
                sale.Insert(product, 1);
                var last = sale.Insert(product, 2);

                var zReport = new CashRegisterService(db.File).CloseRegister();
                var report = new ReportingService(db.File).GetBusinessDayReport(zReport.Number);

                Assert.Equal(1, zReport.Number);
                Assert.Equal(2, report.SalesCount);
                Assert.Equal(last.Number, report.ToDocumentNumber);
                Assert.Equal(6m, report.Sales.Single().Total);
                // After the close, the X report for the day that is now open has no sales.
                Assert.Equal(0, new ReportingService(db.File).GetBusinessDayReport(Pos.Core.FiscalReports.XReport).SalesCount);
            }
        }
    }
}
