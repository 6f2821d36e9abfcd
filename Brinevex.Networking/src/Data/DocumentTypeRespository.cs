/*
 * Reads document types, each joined to its category and warehouse, through one shared query whose
 * rows are turned into objects by two different mappers. All returns them as DocumentType objects,
 * while GetDocumentCategories runs the identical query and hands each row to the category
 * extractor instead, so both lists come from the same rows.
 */
using System.Collections.Generic;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Networking.Data
{
    public class DocumentTypeRespository : EntityRepository<DocumentType>
    {
        /// <summary>
        /// Both mappers read this one column list, so adding, removing or reordering a column
        /// affects All and GetDocumentCategories together. The inner joins drop any document type
        /// whose category or warehouse row is missing.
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
        /// Categories are reached only through document types, so a category that no document type
        /// points to is not returned.
        /// </summary>
        public IEnumerable<DocumentCategory> GetDocumentCategories()
        {
            return GetList(SELECT_DOCUMENT_TYPES, documentCategoryExtractor);
        }
    }
}
