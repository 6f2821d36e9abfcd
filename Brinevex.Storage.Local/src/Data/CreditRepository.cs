/*
 * Reads and writes what customers still owe on credit documents in the local SQLite store.
 * GetBalance sums the open amounts, GetUnpaidDocuments loads the same documents with their open
 * payment rows, and UpdateBalance writes the caller's edits to those payments and paid flags back.
 * Both read queries use the same filter (category 2, PaidStatus 1, StockDirection above 0), so the
 * balance and the document list cover the same documents.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Persistence;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    internal class CreditRepository : Repository, ICreditRepository
    {
        /// <summary>
        /// Each joined row is one document with one of its payments, or with nulls when it has
        /// none. A row adds the document Total when there is no payment, the payment Amount when
        /// its type has MarkAsPaid 0, and 0 otherwise. The sum is negated for StockDirection 1 and
        /// kept positive for higher directions. Example: a StockDirection 2 document of total 100
        /// with no payments adds 100. One with payments of 30 (MarkAsPaid 0) and 70 (MarkAsPaid 1)
        /// adds 30. COALESCE turns an empty set into 0.
        /// </summary>
        private static readonly string SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER =
                                                    @" SELECT COALESCE(SUM(CASE WHEN P.Id IS NULL THEN D.Total WHEN PT.MarkAsPaid = 0 THEN P.Amount ELSE 0 END * CASE WHEN DT.StockDirection=1 THEN -1.00 ELSE 1.00 END), 0) AS OutstandingBalance
                                                                                    FROM    Document D 
                                                                                            INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                                            INNER JOIN Customer C ON C.Id = D.CustomerId
                                                                                            LEFT JOIN Payment P ON P.DocumentId = D.Id
                                                                                            LEFT JOIN PaymentType PT ON P.PaymentTypeId = PT.Id
                                                                                    WHERE   DT.DocumentCategoryId = 2 
                                                                                            AND D.CustomerId = :CustomerId 
                                                                                            AND D.PaidStatus = 1
                                                                                            AND DT.StockDirection > 0";

        /// <summary>
        /// Returns one row per document and open payment. A document with no payments appears once
        /// with null payment columns, and payments whose type has MarkAsPaid 1 are filtered out, so
        /// a document with several open payments spans several rows.
        /// </summary>
        private static readonly string SELECT_UNPAID_DOCUMENTS_WITH_PAYMENT_TYPES =
                                                @"  SELECT D.Id, 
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
                                                               User U ON D.UserId = U.Id INNER JOIN
                                                               DocumentType DT ON D.DocumentTypeId = DT.Id LEFT JOIN
                                                               Payment P ON P.DocumentId = D.Id LEFT JOIN
                                                               PaymentType PT ON PT.Id = P.PaymentTypeId
                                                        WHERE  DT.DocumentCategoryId = 2 
                                                               AND D.CustomerId = :CustomerId
                                                               AND D.PaidStatus = 1
                                                               AND DT.StockDirection > 0 
                                                               AND (P.Id IS NULL OR PT.MarkAsPaid = 0) ";

        /// <summary>
        /// One static extractor instance is reused for every call to GetUnpaidDocuments.
        /// </summary>
        private static readonly UnpaidDocumentsWithPaymentTypesExtractor documentsRowMapper = new UnpaidDocumentsWithPaymentTypesExtractor();

        private static readonly string UPDATE_PAYMENT = "UPDATE Payment SET Amount=:Amount WHERE Id=:Id";
        private static readonly string DELETE_PAYMENT = "DELETE FROM Payment WHERE Id=:Id";
        private static readonly string INSERT_PAYMENT = "INSERT INTO Payment (DocumentId, PaymentTypeId, Amount, Date, UserId, DateCreated) VALUES (:DocumentId, :PaymentTypeId, :Amount, :Date, :UserId, :DateCreated)";
        private static readonly string UPDATE_PAID_STATUS = "UPDATE Document SET PaidStatus=:Status, DateUpdated=:DateUpdated WHERE Id=:Id";

        public decimal GetBalance(Customer customer)
        {
            // The scalar comes back as an untyped object, and Convert.ToDecimal turns whatever
            // numeric type SQLite returns into decimal. Because of the COALESCE, a customer with
            // no matching documents yields 0.
            return Convert.ToDecimal(Get<Object>(SELECT_OUTSTANDING_BALANCE_FOR_CUSTOMER, SQLiteQueryParameter.Single("CustomerId", customer.Id)));
        }

        public IEnumerable<Document> GetUnpaidDocuments(Customer customer)
        {
            return GetList<Document>(SELECT_UNPAID_DOCUMENTS_WITH_PAYMENT_TYPES, SQLiteQueryParameter.Single("CustomerId", customer.Id), documentsRowMapper);
        }

        /// <summary>
        /// Every command is built first and the whole list goes to one Execute call. Commands keep
        /// document order, and within a document the payment commands come before its paid-status
        /// update.
        /// </summary>
        public void UpdateBalance(User user, List<Document> documents)
        {
            var queries = new List<PreparedCommand>();

            foreach (var document in documents)
            {
                foreach (var payment in document.Payments)
                {
                    // A payment whose type has MarkAsPaid false is handled as an existing row and
                    // changed in place by its Id. A positive amount replaces the stored amount.
                    if (!payment.PaymentType.MarkAsPaid)
                    {
                        if (payment.Amount > 0)
                        {
                            queries.Add(new PreparedCommand(
                                        UPDATE_PAYMENT,
                                        new[] {
                                                        new SQLiteQueryParameter("Amount", payment.Amount),
                                                        new SQLiteQueryParameter("Id", payment.Id)
                                        }));
                        }
                        else
                        {
                            // An amount of zero or less removes the payment row instead of storing
                            // it.
                            queries.Add(new PreparedCommand(
                                DELETE_PAYMENT, SQLiteQueryParameter.Single("Id", payment.Id)));
                        }
                    }
                    else
                    {
                        // Payments of a MarkAsPaid type are inserted as new rows against the
                        // document, with the given user's Id and the payment's own dates.
                        queries.Add(new PreparedCommand(
                                INSERT_PAYMENT,
                                new[] {
                                        new SQLiteQueryParameter("DocumentId", document.Id),
                                        new SQLiteQueryParameter("PaymentTypeId", payment.PaymentType.Id),
                                        new SQLiteQueryParameter("Amount", payment.Amount),
                                        new SQLiteQueryParameter("Date", payment.Date),
                                        new SQLiteQueryParameter("UserId", user.Id),
                                        new SQLiteQueryParameter("DateCreated", payment.DateCreated)
                                }));
                    }
                }

                // Only documents flagged IsPaid change status, and DateUpdated takes the local
                // clock time of this call.
                if (document.IsPaid)
                {
                    queries.Add(new PreparedCommand(
                        UPDATE_PAID_STATUS,
                        new[] {
                                new SQLiteQueryParameter("Id", document.Id),
                                new SQLiteQueryParameter("Status", (int) Pos.Core.PaidStatus.Paid),
                                new SQLiteQueryParameter("DateUpdated", DateTime.Now)
                        }));
                }
            }

            // An empty documents list still reaches this call, with no commands.
            Execute(queries);
        }
    }
}
