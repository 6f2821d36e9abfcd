/*
 * Turns one SQLite result row into a DocumentType with a nested category and warehouse, casting
 * the integers in columns 3, 4 and 6 straight to enums.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    /// <summary>
    /// Columns 7, 8 and 11 fill the category and 9, 10 the warehouse; the query must return them in
    /// that order.
    /// </summary>
    public class DocumentTypeRowMapper : IRowMapper<DocumentType>
    {
        /// <summary>
        /// Reads columns 0 to 12 by ordinal. Only column 5 tolerates null, and the string columns
        /// 1, 2, 8, 10, 11 and 12 must be non-null.
        /// </summary>
        public DocumentType Map(SQLiteDataReader record)
        {
            // The category and the document type each get their own LanguageKey, from columns 11
            // and 12.
            return new DocumentType
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Code = record.GetString(2),
                StockDirection = (Pos.Core.StockDirection)record.GetInt32(3),
                EditorType = (Pos.Core.EditorType)record.GetInt32(4),
                PrintTemplate = record.GetNullableString(5),
                PriceType = (Pos.Core.PriceType)record.GetInt32(6),

                DocumentCategory = new DocumentCategory { Id = record.GetValue(7), Name = record.GetString(8), LanguageKey = record.GetString(11) },

                Warehouse = new Warehouse
                {
                    Id = record.GetValue(9),
                    Name = record.GetString(10)
                },

                LanguageKey = record.GetString(12)
            };
        }
    }
}
