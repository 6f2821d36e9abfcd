/*
 * Reads document types from the local SQLite store, each joined to its category and warehouse,
 * through the inherited GetList helper. All and GetDocumentCategories run the same query and
 * differ only in the object passed to GetList: a row mapper for document types, or
 * DocumentCategoryExtractor for categories.
 */
using System.Collections.Generic;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Represents document types repository.
    /// </summary>
    public class DocumentTypeRepository : DataRepository<DocumentType>
    {
        /// <summary>
        /// Id and Name each appear three times and LanguageKey twice, so only the column order
        /// tells them apart; keep this list in step with both mappers. The inner joins drop any
        /// type whose category or warehouse row is missing.
        /// </summary>
        private static readonly string SELECT_DOCUMENT_TYPES = @"SELECT T.Id, 
                                                                        T.Name, 
                                                                        T.Code, 
                                                                        T.StockDirection,
                                                                        T.EditorType,
                                                                        T.PrintTemplate,
                                                                        T.PriceType,
                                                                        C.Id, 
                                                                        C.Name,
                                                                        W.Id,
                                                                        W.Name,
                                                                        C.LanguageKey,
                                                                        T.LanguageKey
                                                                FROM    DocumentType T 
                                                                        INNER JOIN DocumentCategory C ON C.Id = T.DocumentCategoryId
                                                                        INNER JOIN Warehouse W ON T.WarehouseId = W.Id";

        private static readonly DocumentTypeRowMapper documentTypeRowMapper = new DocumentTypeRowMapper();
        private static readonly DocumentCategoryExtractor documentCategoryExtractor = new DocumentCategoryExtractor();

        public override IEnumerable<DocumentType> All()
		{
            return GetList(SELECT_DOCUMENT_TYPES, documentTypeRowMapper);
		}

        /// <summary>
        /// Gets list of document categories.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DocumentCategory> GetDocumentCategories() 
        {
            // Categories come from document type rows, so a category that no document type
            // references is never returned.
            return GetList(SELECT_DOCUMENT_TYPES, documentCategoryExtractor);
        }
    }
}
