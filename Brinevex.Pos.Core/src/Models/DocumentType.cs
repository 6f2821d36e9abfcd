namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A kind of document with its stock direction, the price its items start from, the editor
    /// and print template, and the warehouse it books into.
    /// </summary>
    public class DocumentType
    {
        public object Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string LanguageKey { get; set; }

        public DocumentCategory DocumentCategory { get; set; }

        public StockDirection StockDirection { get; set; }

        public EditorType EditorType { get; set; }

        public PriceType PriceType { get; set; }

        public string PrintTemplate { get; set; }

        public Warehouse Warehouse { get; set; }

        /// <summary>
        /// Code of the document type used for the manufacturing of this type's items.
        /// </summary>
        public string ManufactureDocumentTypeCode { get; set; }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
