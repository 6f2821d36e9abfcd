/*
 * Folds rows of unpaid documents joined with their payments into one Document per id, each marked
 * Unpaid and holding the payments found for it. A document's fields, type and user come from its
 * first row, and later rows with the same id only add payments. Document types are cached by id,
 * so documents of one type share a single DocumentType object.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    internal class UnpaidDocumentsWithPaymentTypesExtractor : IDataExtractor<Document>
    {
        public IEnumerable<Document> Extract(System.Data.IDataReader reader)
        {
            var documents = new Dictionary<object, Document>();
            var documentTypes = new Dictionary<object, DocumentType>();

            while (reader.Read())
            {
                var documentId = reader.GetValue(0);

                // Several rows can carry the same document id. Only the first builds the Document,
                // and later ones reuse it to attach further payments.
                if (!documents.TryGetValue(documentId, out var document))
                {
                    DocumentType documentType;
                    var documentTypeId = reader.GetValue(6);

                    if (documentTypes.ContainsKey(documentTypeId))
                    {
                        documentType = documentTypes[documentTypeId];
                    }
                    else
                    {
                        documentType = new DocumentType()
                        {
                            Id = documentTypeId,
                            Name = reader.GetString(7),
                            Code = reader.GetString(8),
                            StockDirection = (StockDirection)reader.GetInt32(9),
                            LanguageKey = reader.GetString(10)
                        };

                        documentTypes.Add(documentTypeId, documentType);
                    }

                    document = new Document
                    {
                        Id = documentId,
                        Number = reader.GetString(1),
                        Total = reader.GetDecimal(2),
                        Date = reader.GetDateTime(3),
                        DateCreated = reader.GetDateTime(4),
                        DateUpdated = reader.GetDateTime(5),
                        DocumentType = documentType,
                        User = new User
                        {
                            Id = reader.GetValue(11),
                            FirstName = reader.GetNullableString(12),
                            LastName = reader.GetNullableString(13)
                        },
                        PaidStatus = PaidStatus.Unpaid
                    };

                    documents.Add(documentId, document);
                }

                // A null payment id (14) means the row carries no payment. The document is still
                // kept, but this row adds nothing to its Payments. For example, a document with no
                // payments arrives as one row and is returned with no payment from it.
                if (reader.IsDBNull(14))
                {
                    continue;
                }

                // A PaymentType is built fresh for each row, with MarkAsPaid false. Document
                // types, by contrast, are shared through the cache.
                var payment = new Payment
                {
                    Id = reader.GetValue(14),
                    PaymentType = new PaymentType
                    {
                        Id = reader.GetValue(15),
                        Name = reader.GetString(16),
                        MarkAsPaid = false
                    },
                    Amount = reader.GetDecimal(17)
                };

                document.Payments.Add(payment);
            }

            return documents.Values;
        }
    }
}
