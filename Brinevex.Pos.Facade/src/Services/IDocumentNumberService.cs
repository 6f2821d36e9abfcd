using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Facade.Services
{
    public interface IDocumentNumberService
    {
        /// <summary>
        /// The document's number for the given counter, from the pattern, or from the pattern that
        /// the templates keep for its document type.
        /// </summary>
        string GetNextDocumentNumberFor(Document document, int counter, string pattern = null);
    }
}
