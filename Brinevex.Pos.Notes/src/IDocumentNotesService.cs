/*
 * Defines a contract for storing a document's note and internal note.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Notes
{
    public interface IDocumentNotesService
    {
        void SaveNotes(Document document, string note, string internalNote);
    }
}
