/*
 * Rebuilds unpaid documents from a joined result set in which a document appears once per payment,
 * or on one row with no payment. Rows are grouped by the id in column 0, so each document is
 * created only once. Document types are shared through a cache keyed by column 6, and each row
 * with a payment id adds a Payment to its document. Every document built here is marked Unpaid.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;


namespace Brinevex.Networking.Data.RowMappers
{
    internal class UnpaidDocumentsWithPaymentTypesExtractor : Brinevex.Data.IDataExtractor<Document>
    {
        public IEnumerable<Document> Extract(IDataReader reader)
        {
            // Both caches are keyed by the raw column values, so ids match by the boxed value's
            // equality.
            var documents = new Dictionary<object, Document>();
            var documentTypes = new Dictionary<object, DocumentType>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                Document document;

                if (!documents.TryGetValue(id, out document))
                {
                    DocumentType type;

                    var typeId = reader.GetValue(6);

                    // Documents of the same type share one DocumentType instance instead of each
                    // getting its own copy.
                    if (documentTypes.ContainsKey(typeId))
                    {
                        type = documentTypes[typeId];
                    }
                    else
                    {
                        type = new DocumentType
                        {
                            Id = typeId,
                            Name = reader.GetString(7),
                            Code = reader.GetString(23),
                            StockDirection = (StockDirection)reader.GetInt32(24),
                            LanguageKey = reader.GetString(25),                            
                        };

                        documentTypes.Add(typeId, type);
                    }

                    document = new Document
                    {
                        Id = id,
                        Number = reader.GetString(1),
                        Total = reader.ToDecimal(2),
                        Date = reader.GetDateTime(3),
                        DateCreated = reader.GetDateTime(4),
                        DateUpdated = reader.GetDateTime(5),
                        DocumentType = type,
                        User = new User
                        {
                            Id = reader.GetValue(26),
                            FirstName = reader.GetNullableString(27),
                            LastName = reader.GetNullableString(28),
                        },
                        PaidStatus = PaidStatus.Unpaid
                    };

                    documents.Add(id, document);
                }

                // A null in column 29 marks a row that carries only document data, so the document
                // is kept with no payment added. Example: rows (7, payment 40), (7, payment 41)
                // and (8, null) give document 7 with two payments and document 8 with none.
                if (!reader.IsDBNull(29))
                {
                    // MarkAsPaid is false on every payment type built here.
                    var payment = new Payment
                    {
                        Id = reader.GetValue(29),
                        PaymentType = new PaymentType
                        {
                            Id = reader.GetValue(30),
                            Name = reader.GetString(22),
                            MarkAsPaid = false
                        },
                        Amount = reader.ToDecimal(32),
                    };

                    document.Payments.Add(payment);
                }
            }

            return documents.Values;
        }
    }
}
