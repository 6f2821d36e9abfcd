/*
 * Computes what a customer still owes on documents of category 2 and writes later settlements
 * back. A document qualifies when its type has a positive StockDirection and its PaidStatus is 1.
 * Within such a document, a missing payment means the whole total is open, and a payment whose
 * type has MarkAsPaid = 0 is an open portion. GetBalance sums these amounts, and
 * GetUnpaidDocuments loads the documents with their open payments through a row extractor.
 * UpdateBalance stores the caller's edited documents in one transaction and sets PaidStatus 2 on
 * settled ones, so that neither query returns them again.
 */
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Persistence;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Brinevex.Networking.Data
{
    internal class CreditRepository : Repository, ICreditRepository
    {
        /// <summary>
        /// Each row of the Document to Payment left join adds D.Total when there is no payment,
        /// P.Amount when the payment type has MarkAsPaid = 0, and 0 otherwise. The result is
        /// negated when StockDirection is 1, and a document with several payments yields several
        /// rows. Example: a total of 50 with a 30 payment of a MarkAsPaid = 0 type and a 20 payment
        /// of a MarkAsPaid type, with StockDirection 2, gives 30 + 0 = 30. With StockDirection 1 it
        /// gives -30. COALESCE returns 0 when no row matches.
        /// </summary>
        private static readonly string SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER = @" SELECT  COALESCE(SUM((CASE WHEN P.Id IS NULL THEN D.Total WHEN PT.MarkAsPaid = 0 THEN P.Amount ELSE 0 END) * (CASE WHEN DT.StockDirection=1 THEN -1.00 ELSE 1.00 END)), 0)
                                                                                    FROM    Document D 
                                                                                            INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                                            INNER JOIN Customer C ON C.Id = D.CustomerId
                                                                                            LEFT JOIN Payment P ON P.DocumentId = D.Id
                                                                                            LEFT JOIN PaymentType PT ON P.PaymentTypeId = PT.Id
                                                                                    WHERE   DT.DocumentCategoryId = 2 
                                                                                            AND D.CustomerId = @CustomerId 
                                                                                            AND D.PaidStatus=1
                                                                                            AND DT.StockDirection > 0";



        /// <summary>
        /// Uses the same filter as the balance query but keeps only rows with no payment or with a
        /// MarkAsPaid = 0 payment. A document whose payments are all of MarkAsPaid types therefore
        /// disappears, and one with several open payments appears on several rows, which the
        /// extractor maps into Document objects.
        /// </summary>
        private static readonly string SELECT_UNPAID_DOCUMENTS_WITH_PAYMENT_TYPES = @"  SELECT D.Id,
                                                                                               D.Number,
                                                                                               D.Total,
                                                                                               D.Date,
                                                                                               D.DateCreated,
                                                                                               D.DateUpdated,
                                                                                               DT.Id AS DocumentTypeId,
                                                                                               DT.Name AS DocumentTypeName,
                                                                                               DT.Code,
                                                                                               DT.StockDirection,
                                                                                               DT.LanguageKey,
                                                                                               U.Id AS UserId,
                                                                                               U.FirstName,
                                                                                               U.LastName,
                                                                                               P.Id,
                                                                                               PT.Id AS PaymentTypeId,
                                                                                               PT.Name,
                                                                                               P.Amount
                                                                                        FROM   Document D INNER JOIN 
                                                                                               [User] U ON D.UserId = U.Id INNER JOIN
                                                                                               DocumentType DT ON D.DocumentTypeId = DT.Id LEFT JOIN
                                                                                               Payment P ON P.DocumentId = D.Id LEFT JOIN
                                                                                               PaymentType PT ON PT.Id = P.PaymentTypeId
                                                                                        WHERE  DT.DocumentCategoryId = 2 
                                                                                               AND D.CustomerId = @CustomerId
                                                                                               AND D.PaidStatus = 1
                                                                                               AND DT.StockDirection > 0 
                                                                                               AND (P.Id IS NULL OR PT.MarkAsPaid = 0) ";

        private static readonly string UPDATE_PAYMENT = "UPDATE Payment SET Amount=@Amount WHERE Id=@Id";
        private static readonly string DELETE_PAYMENT = "DELETE FROM Payment WHERE Id=@Id";
        private static readonly string INSERT_PAYMENT = "INSERT INTO Payment (DocumentId, PaymentTypeId, Amount, Date, UserId, DateCreated) VALUES (@DocumentId, @PaymentTypeId, @Amount, @Date, @UserId, @DateCreated)";
        /// <summary>
        /// Status 2 is written once a document is settled, while both queries above select only
        /// PaidStatus 1.
        /// </summary>
        private static readonly string UPDATE_PAID_STATUS = "UPDATE Document SET PaidStatus=@Status, DateUpdated=@DateUpdated WHERE Id=@Id";

        private static readonly UnpaidDocumentsWithPaymentTypesExtractor documentsRowMapper = new UnpaidDocumentsWithPaymentTypesExtractor();

        public decimal GetBalance(Customer customer)
        {
            // The scalar arrives as object and is converted to decimal. Thanks to COALESCE there
            // is a value even for a customer without qualifying documents.
            return System.Convert.ToDecimal(Get<object>(SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER, QueryParameter.Single("CustomerId", customer.Id)));
        }

        public IEnumerable<Document> GetUnpaidDocuments(Customer customer)
        {
            return GetList<Document>(SELECT_UNPAID_DOCUMENTS_WITH_PAYMENT_TYPES, QueryParameter.Single("CustomerId", customer.Id), documentsRowMapper);
        }

        /// <summary>
        /// Expects documents as returned by GetUnpaidDocuments and then edited by the caller.
        /// Payments of MarkAsPaid = false types are existing rows addressed by their Id. Payments
        /// of MarkAsPaid types are inserted as new rows, with the given user and the payment's own
        /// Date and DateCreated.
        /// </summary>
        public void UpdateBalance(User user, List<Document> documents)
        {
            using (Connector connector = new Connector())
            {
                using (SqlConnection connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (var document in documents)
                            {
                                foreach (var payment in document.Payments)
                                {
                                    // Open credit payments are only updated or deleted here and
                                    // never inserted.
                                    if (!payment.PaymentType.MarkAsPaid)
                                    {
                                        // An amount above zero rewrites the remaining credit, and
                                        // zero or a negative amount deletes the row. Example: a
                                        // credit of 30 with 20 now settled arrives as 10 and is
                                        // updated. Once fully settled it arrives as 0 and is
                                        // removed.
                                        if (payment.Amount > 0m)
                                        {
                                            // Credit payment with money field > 0 ... update it
                                            connector.Execute(UPDATE_PAYMENT, new[] { new QueryParameter("Amount", payment.Amount), new QueryParameter("Id", payment.Id) }, transaction);
                                        }
                                        else
                                        {
                                            // Credit payment with money field == 0 ... remove it
                                            connector.Execute(DELETE_PAYMENT, QueryParameter.Single("Id", payment.Id), transaction);
                                        }
                                    }
                                    else
                                    {
                                        // Each MarkAsPaid payment in Payments is inserted without
                                        // any check against stored rows, so the list must hold
                                        // only new settlements of those types.
                                        connector.Execute(INSERT_PAYMENT, new[] {
                                            new QueryParameter("DocumentId", document.Id),
                                            new QueryParameter("PaymentTypeId", payment.PaymentType.Id),
                                            new QueryParameter("Amount", payment.Amount),
                                            new QueryParameter("Date", payment.Date),
                                            new QueryParameter("UserId", user.Id),
                                            new QueryParameter("DateCreated", payment.DateCreated)
                                        }, transaction);
                                    }
                                }

                                // Whether a document counts as paid is decided by the Document
                                // model's IsPaid value, not by a query here.
                                if (document.IsPaid)
                                {
                                    connector.Execute(UPDATE_PAID_STATUS, new[] {
                                        new QueryParameter("Id", document.Id),
                                        new QueryParameter("Status", 2),
                                        new QueryParameter("DateUpdated", System.DateTime.Now)
                                    }, transaction);
                                }
                            }

                            // All payment changes and status updates for every document in the
                            // list commit together.
                            transaction.Commit();
                        }
                        catch
                        {
                            // Rollback errors are ignored so that the original exception is
                            // rethrown unchanged.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch { }

                            throw;
                        }
                    }
                }
            }
        }
    }
}
