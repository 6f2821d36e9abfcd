/*
 * Runs the till's business-day close twice on one database. The first close comes while a second
 * order is still open, so it must be cancelled, the open-tables dialog must show that order's
 * total of 4.6, and no Z report may exist yet. Once that order is paid by card, the same close
 * must go through, and Z report 1 must cover both sales.
 */
using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    /// <summary>
    /// Shares TillCollection with SaleWorkflowTests so that the two classes, which both set the
    /// till's static state, never run at the same time.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class BusinessDayWorkflowTests
    {
        [Fact]
        public void ClosingIsRefusedWhileAnOrderIsOpenAndThenPutsTheDaysSalesIntoTheZReport()
        {
            using (var till = new Till())
            {
                var cola = till.Product("Cola", 2.4m, 20);
                var water = till.Product("Water", 1.1m, 10);
                var cash = new PaymentType { Name = "Cash", IsChangeAllowed = true, MarkAsPaid = true };
                var card = new PaymentType { Name = "Card", MarkAsPaid = true };
                till.Documents.SavePaymentType(cash);
                till.Documents.SavePaymentType(card);
                var first = till.NewOrder();
                till.Add(first, cola, 3);
                // Cash allows change. The report below counts 7.2 of the 10 tendered, which is 3 ×
                // 2.4.
                var sale = till.Pay(first, new Payment(cash, 10m));
                var open = till.NewOrder();
                till.Add(open, water, 2);
                till.Add(open, cola, 1);
                // The second order is stored unpaid, through the create-order steps only, so the
                // open-orders check has an order to find.
                till.Run(Till.Chain("Storage.CreateOrder", "CreateOrder"), ("Order", open));
                var close = Till.Chain("Storage.BusinessDay.Close", "BusinessDay.CheckOpenOrders", "BusinessDay.CloseDay", "ResetOrderNumberTask");

                Assert.True(till.Run(close).IsCanceled);
                Assert.Equal(4.6m, Till.OpenTablesDialog.Shown.Single().Total);
                Assert.Equal(0, new CashRegisterService(till.Db.File).GetLastZReportNumber());

                var second = till.Pay(open, new Payment(card, 4.6m));

                Assert.False(till.Run(close).IsCanceled);
                var report = new ReportingService(till.Db.File).GetBusinessDayReport(1);
                Assert.Equal(2, report.SalesCount);
                Assert.Equal((sale.Number, second.Number), (report.FromDocumentNumber, report.ToDocumentNumber));
                Assert.Equal(new[] { ("Cash", 7.2m), ("Card", 4.6m) }, report.Payments.Select(x => (x.PaymentType.Name, x.Amount)).OrderByDescending(x => x.Name));
                // Card is 2 × 1.1 + 2.4 = 4.6, and the two sales total 11.8. Tax is taken out of
                // these tax-inclusive amounts: 1.2 from 7.2 and 0.4 from 2.4 at 20 %, and 0.2 from
                // 2.2 at 10 %, which makes 1.8 in all.
                Assert.Equal((11.8m, 1.8m), (report.TaxReports.Sum(x => x.Total), report.TaxReports.Sum(x => x.TotalTax)));
            }
        }
    }
}
