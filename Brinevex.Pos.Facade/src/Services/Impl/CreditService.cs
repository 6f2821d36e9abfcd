/*
 * Applies a customer's credit payment across unpaid documents and passes balance and
 * unpaid-document queries straight to the credit repository. UpdateBalance walks the given
 * documents in order and draws the payment down against each document's outstanding payments. It
 * records a per-document summary as it goes. Only after the whole amount has been placed does it
 * save the touched documents for the session user.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Attributes;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Facade.Services.Impl
{
    public class CreditService : ICreditService
    {
        private readonly ICreditRepository repository;

        public CreditService(ICreditRepository repository)
        {
            this.repository = repository;
        }

        public decimal GetBalance(Customer customer)
        {
            return repository.GetBalance(customer);
        }

        public IEnumerable<Document> GetUnpaidDocuments(Customer customer)
        {
            return repository.GetUnpaidDocuments(customer);
        }

        public CreditPaymentSummary UpdateBalance(Customer customer, Payment payment, List<Document> documents)
        {
            // This is the part of the incoming payment not yet placed; each document draws from it
            // until it reaches zero.
            decimal amount = payment.Amount;

            List<Document> docs = new List<Document>();

            CreditPaymentSummary credit = new CreditPaymentSummary()
            {
                Customer = customer,
                Payment = payment
            };

            // Documents with no payments are skipped, and the rest are served in list order, so
            // earlier documents are settled first. Example: a payment of 100 against A (payments
            // 60 and 30) and B (payment 50) takes 60 and 30 on A, then 10 on B, and the loop
            // stops.
            foreach (var document in documents.Where(x => x.Payments.Any()))
            {
                decimal paidAmountForDocument = default;
                
                // This is captured before any payment is reduced, so the summary can show the
                // balance before and after.
                var dueAmountBefore = GetAmountDueFor(document);

                foreach (Payment documentPayment in document.Payments.Where(x => !x.PaymentType.MarkAsPaid))
                {  
                    // Once amount reaches zero, later payments on this document have 0 taken and
                    // stay unchanged.
                    decimal amountToUse = Math.Min(documentPayment.Amount, amount);
                    amount -= amountToUse;
                    paidAmountForDocument += amountToUse;
                    documentPayment.Amount -= amountToUse;
                }

                if (paidAmountForDocument > decimal.Zero)
                {
                    // Whatever this document received is recorded as a single payment of the
                    // incoming payment's type.
                    document.Payments.Add(new Payment(payment.PaymentType, paidAmountForDocument));
                }                

                credit.Documents.Add(new CreditPaymentSummaryDocument
                {
                    Id = document.Id,
                    Number = document.Number,
                    PaidAmount = paidAmountForDocument,
                    Total = document.Total,
                    PreviousBalance = dueAmountBefore,
                    Date = document.Date,
                    Balance = GetAmountDueFor(document)
                });

                docs.Add(document);

                // The document counts as paid when none of its non-mark-as-paid payments has a
                // positive amount left.
                if (!document.Payments.Any(x => x.Amount > 0 && !x.PaymentType.MarkAsPaid))
                {
                    document.PaidStatus = PaidStatus.Paid;
                }

                // The loop stops once the payment is used up, so later documents get no summary
                // entry and are not saved.
                if (amount == decimal.Zero)
                {
                    break;
                }
            }

            // Any leftover means the documents could not absorb the full payment. The in-memory
            // documents have already been changed at this point, but nothing is saved to the
            // repository.
            if (amount > decimal.Zero)
            {
                throw new InvalidAmountException
                {
                    AvailableAmount = credit.Documents.Sum(x => x.PaidAmount),
                    RequestedAmount = payment.Amount
                };
            }

            // Only the documents the loop reached are saved, under the current session user.
            if (credit.HasDocuments)
            {
                repository.UpdateBalance(Session.Get<User>(), docs);
            }     

            return credit;
        }

        /// <summary>
        /// Due amount does not include payments that have mark as paid set
        /// </summary>
        private static decimal GetAmountDueFor(Document doc)
        {
            return doc.Payments.Where(x => !x.PaymentType.MarkAsPaid).Sum(x => x.Amount);
        }
    }
}
