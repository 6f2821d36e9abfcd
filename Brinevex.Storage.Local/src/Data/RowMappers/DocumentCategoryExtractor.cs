/*
 * Reads joined rows of document types and their categories and folds them into one
 * DocumentCategory per category id, each holding the document types found for it. Every row adds
 * one document type. The first row seen for a category supplies that category's name and language
 * key, and the dictionary keeps later rows attached to the same category object.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class DocumentCategoryExtractor : IDataExtractor<DocumentCategory>
    {
        public IEnumerable<DocumentCategory> Extract(IDataReader reader)
        {
            var categories = new Dictionary<object, DocumentCategory>();

            while (reader.Read())
            {
                var categoryId = reader.GetValue(7);

                DocumentCategory category;

                // The category name (8) and language key (11) come from the first row for an id.
                // Later rows with different values for these columns are ignored.
                if (categories.ContainsKey(categoryId))
                {
                    category = categories[categoryId];
                }
                else
                {
                    category = new DocumentCategory(categoryId, reader.GetString(8))
                    {
                        LanguageKey = reader.GetString(11)
                    };

                    categories.Add(categoryId, category);
                }

                // Each type links back to its shared category object. Each type gets its own
                // Warehouse instance, even when several rows carry the same warehouse id.
                category.DocumentTypes.Add(new DocumentType
                {
                    Id = reader.GetValue(0),
                    Name = reader.GetString(1),
                    Code = reader.GetString(2),
                    StockDirection = (StockDirection)reader.GetInt32(3),
                    EditorType = (EditorType)reader.GetInt32(4),
                    PrintTemplate = reader.GetNullableString(5),
                    PriceType = (PriceType)reader.GetInt32(6),
                    DocumentCategory = category,
                    Warehouse = new Warehouse
                    {
                        Id = reader.GetValue(9),
                        Name = reader.GetString(10)
                    },
                    LanguageKey = reader.GetString(12)
                });
            }

            return categories.Values;
        }
    }
}
