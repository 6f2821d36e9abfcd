/*
 * Offers document note saving as a local service. The constructor gets a NotesRepository through
 * the base class, and SaveNotes hands the document's Id and both note strings to that repository.
 * Dispose releases the repository before the base class cleans up.
 */
using Brinevex.Pos.Notes.Local.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;

namespace Brinevex.Pos.Notes.Local.Services
{
    public class DocumentNotesService : LocalService, IDocumentNotesService
    {
        #region Members

        private NotesRepository notesRepository;

        #endregion

        #region Constructors

        public DocumentNotesService()
            :base()
        {
            notesRepository = InitializeRepository<NotesRepository>();
        }

        #endregion

        #region IDocumentNotesService implementation

        public void SaveNotes(Document document, string note, string internalNote)
        {
            // Only the document's Id is read, so a null document throws here before anything is
            // written.
            notesRepository.AddNotes(document.Id, note, internalNote);
        }

        #endregion

        #region Dispose

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                notesRepository.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
