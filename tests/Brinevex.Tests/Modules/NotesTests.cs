/*
 * Uses reflection to point the Lite storage's private static default database file at the till's
 * own database, so the notes service registered by LocalNotesModule writes to the same file that
 * the till's document service reads. The previous value is restored in finally.
 */
using System.Reflection;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Notes;
using Brinevex.Pos.Notes.Local;
using Brinevex.Storage.Local;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Modules
{
    [Collection(TillCollection.Name)]
    public class NotesTests
    {
        /// <summary>
        /// The notes page saves through the service that the Lite notes module registers, which
        /// works on the program's default database file.
        /// </summary>
        [Fact]
        public void NotesSavedOnADocumentAreReadBack()
        {
            var file = typeof(SQLiteRepositoryInitializer).GetField("_defaultDatabaseFile", BindingFlags.NonPublic | BindingFlags.Static);
            // The field is static and shared by later tests, so its old value is kept here to be
            // put back.
            var previous = file.GetValue(null);
            using (var till = new Till())
            {
                file.SetValue(null, till.Db.File);
                try
                {
                    var cash = new PaymentType { Name = "Cash", MarkAsPaid = true };
                    till.Documents.SavePaymentType(cash);
                    var order = till.NewOrder();
                    till.Add(order, till.Product("Water", 1m, 10), 1);
                    // A paid document has to exist before notes can be saved against it.
                    var document = till.Pay(order, new Payment(cash, 1m));

                    // Initialize runs only after the field has been set, so the service it
                    // registers works on this till's file.
                    new LocalNotesModule().Initialize();
                    BrinevexContainer.Resolve<IDocumentNotesService>().SaveNotes(document, "Thank you", "Paid late");

                    // The notes are read back through the till's own document service, which shows
                    // that both notes reached the shared file.
                    var stored = till.Documents.GetDocument(document.Id);
                    Assert.Equal(("Thank you", "Paid late"), (stored.Note, stored.InternalNote));
                }
                finally
                {
                    file.SetValue(null, previous);
                }
            }
        }
    }
}
