/*
 * Loads document types from the local SQLite database, each joined with its category and
 * warehouse, and reuses that same query to produce categories. Both public methods pass the shared
 * SQL to the inherited GetList with a different mapper, so the mapper alone decides what each row
 * becomes. Because both joins are INNER, a type whose category or warehouse row is missing is left
 * out.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;

namespace Brinevex.Storage.Local.Data
{
    public class DocumentTypeRespository : DataRepository<DocumentType>
    {
        /// <summary>
        /// The Id and Name columns repeat across T, C and W with no aliases, so column position is
        /// what tells them apart.
        /// </summary>
        static readonly string SELECT_DOCUMENT_TYPES = @"SELECT T.Id, 
                                                                        T.Name, 
                                                                        T.Code, 
                                                                        T.StockDirection,
                                                                        T.EditorType,
                                                                        T.PrintTemplate,
                                                                        T.PriceType,
                                                                        C.Id, 
                                                                        C.Name,
                                                                        W.Id,
                                                                        W.Name 
                                                                FROM    DocumentType T 
                                                                        INNER JOIN DocumentCategory C ON C.Id = T.DocumentCategoryId
                                                                        INNER JOIN Warehouse W ON T.WarehouseId = W.Id";

        static readonly DocumentTypeRowMapper documentTypeRowMapper = new DocumentTypeRowMapper();
        static readonly DocumentCategoryExtractor documentCategoryExtractor = new DocumentCategoryExtractor();

        public override IEnumerable<DocumentType> All()
        {
            return GetList(SELECT_DOCUMENT_TYPES, documentTypeRowMapper);
        }

        public IEnumerable<DocumentCategory> GetDocumentCategories()
        {
            // The query has no DISTINCT, so a category used by three document types comes back in
            // three rows.
            return GetList(SELECT_DOCUMENT_TYPES, documentCategoryExtractor);
        }
    }
}
