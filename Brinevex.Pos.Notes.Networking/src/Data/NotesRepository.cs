/*
 * Stores a document's note and internal note in the Document table with one parameterized UPDATE
 * keyed by the document's Id, run through the inherited Execute helper.
 */
using Brinevex.Data;

namespace Brinevex.Pos.Notes.Networking.Data
{
    /// <summary>
    /// Implements notes IRepository.
    /// </summary>
    /// <seealso cref="Brinevex.Data.Repository" />
    public class NotesRepository : Repository
    {
        #region Queries
        private static string SAVE_NOTES = "UPDATE Document SET Note=@Note, InternalNote=@InternalNote WHERE Id=@Id";
        #endregion

        #region Methods
        public void AddNotes(object documentId, string note, string internalNote)
        {
            // Both columns are overwritten on each call, so a note left empty replaces its stored
            // value; an Id that matches no row updates nothing.
            Execute(SAVE_NOTES, new[] 
            {
                new QueryParameter("Id", documentId),
                new QueryParameter("Note", note),
                new QueryParameter("InternalNote", internalNote),
            });
        }
        #endregion
    }
}
