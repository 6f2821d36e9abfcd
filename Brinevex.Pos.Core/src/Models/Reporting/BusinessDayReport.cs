/*
 * Summary of one business day: document range, counts, per-user sales, taxes, starting cash and
 * discounts. Refunds and both payment totals are not stored. They are derived from Sales by
 * splitting each user's payments by sign, then summing per payment type in SumPayments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models.Reporting
{
    public class BusinessDayReport
    {
        /// <summary>
        /// Business day report number.
        /// </summary>
        public int ReportNumber { get; set; }

        public string FromDocumentNumber { get; set; }

        public string ToDocumentNumber { get; set; }

        public int SalesCount { get; set; }

        public int RefundsCount { get; set; }

        public DateTime ReportDate { get; set; }

        public IEnumerable<ShiftReport> Sales { get; set; }

        public IEnumerable<ShiftReport> CreditPaymentsCollected { get; set; }

        public IEnumerable<ShiftReport> Refunds
        {
            get
            {
                // Builds the refund query once and caches it. LINQ defers the query, so each read
                // re-enumerates the Sales collection held at first read and creates new
                // ShiftReport objects.
                if (refunds == null)
                {
                    refunds = this.Sales.Select(sale =>
                            new ShiftReport
                            {
                                User = sale.User,
                                Payments = new List<Payment>(sale.Payments.Where(x => x.Amount < 0))
                            });
                }

                // Drops users with no negative payments, so a user with only sales is absent here.
                return refunds.Where(x => x.Payments.Any());
            }
        }

        private IEnumerable<ShiftReport> refunds;

        public IEnumerable<TaxReport> TaxReports { get; set; }

        public IEnumerable<Payment> Payments
        {
            get
            {
                // Keeps only positive amounts; zero amounts appear in neither Payments nor
                // Refunds.
                var payments = this.Sales.Select(sale =>
                    new ShiftReport
                    {
                        User = sale.User,
                        Payments = new List<Payment>(sale.Payments.Where(x => x.Amount > 0))
                    })
                    .Where(x => x.Payments.Any());



                return this.SumPayments(payments);
            }
        }

        public IEnumerable<Payment> RefundPayments => this.SumPayments(this.Refunds);

        private IEnumerable<Payment> SumPayments(IEnumerable<ShiftReport> shiftReports)
        {
            // Groups by payment type Id and takes the type object from each group's first payment;
            // Cash 50, Card 20 and Cash 30 give Cash 80 and Card 20.
            return shiftReports
               .SelectMany(x => x.Payments)
               .GroupBy(p => p.PaymentType.Id)
               .Select(g =>
               {
                   var first = g.First();

                   return new Payment(first.PaymentType, g.Sum(x => x.Amount));
               });
        }

        public IEnumerable<StartingCashRecord> StartingCashRecords { get; set; }

        public decimal DiscountsGranted { get; set; }

        public CashRegister CashRegister { get; set; }
    }
}
