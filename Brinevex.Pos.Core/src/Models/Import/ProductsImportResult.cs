/*
 * Counts of products created and updated by one import, plus a document number.
 */
namespace Brinevex.Pos.Core.Models.Import
{
    public class ProductsImportResult
    {
        public int NumberOfCreatedProducts { get; set; }

        public int NumberOfUpdatedProducts { get; set; }

        public string DocumentNumber { get; set; }
    }
}
