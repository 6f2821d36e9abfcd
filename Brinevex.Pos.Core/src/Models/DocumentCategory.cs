using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A group of document types, such as sales or purchase.
    /// </summary>
    public class DocumentCategory
    {
        public DocumentCategory()
        {
        }

        public DocumentCategory(object id, string name)
        {
            Id = id;
            Name = name;
        }

        public object Id { get; set; }

        public string Name { get; set; }

        public string LanguageKey { get; set; }

        public List<DocumentType> DocumentTypes { get; } = new List<DocumentType>();
    }
}
