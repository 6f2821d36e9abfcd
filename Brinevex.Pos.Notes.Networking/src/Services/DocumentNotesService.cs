/*
 * Saves a document's two notes by handing its Id to a NotesRepository that this service creates
 * once and reuses.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Notes.Networking.Data;

namespace Brinevex.Pos.Notes.Networking.Services
{
    public class DocumentNotesService : IDocumentNotesService
    {
        #region Fields
        readonly NotesRepository repo = new NotesRepository();
        #endregion

        #region Methods
        public void SaveNotes(Document document, string note, string internalNote)
        {
            // Only the document's Id is read here; no other document field is written.
            repo.AddNotes(document.Id, note, internalNote);
        }
        #endregion
    }
}
