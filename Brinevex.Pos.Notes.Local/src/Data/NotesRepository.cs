/*
 * Writes a document's note and internal note into its Document row in the local SQLite store,
 * using one parameterized update.
 */
using Brinevex.Data.SQLite;

namespace Brinevex.Pos.Notes.Local.Data
{
    public class NotesRepository : Repository
    {
        #region Const

        private static string SAVE_NOTES = "UPDATE Document SET Note=:Note, InternalNote=:InternalNote WHERE Id=:Id";

        #endregion

        #region Public methods

        public void AddNotes(object documentId, string note, string internalNote)
        {
            // An UPDATE that matches no Id changes no rows, so saving notes for an unknown
            // document writes nothing.
            Execute(SAVE_NOTES, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", documentId), new SQLiteQueryParameter("Note", note), new SQLiteQueryParameter("InternalNote", internalNote) });
        }

        #endregion
    }
}
