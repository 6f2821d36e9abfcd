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
            var previous = file.GetValue(null);
            using (var db = new LiteDatabase())
            {
                file.SetValue(null, db.File);
                try
                {
                    var product = new Product { Name = "Water", Price = 1m };
                    new Brinevex.Storage.Local.Services.ProductService(db.File).Save(product);
                    var sale = new Sale(db.File);
                    var document = sale.Insert(product, 1);

                    new LocalNotesModule().Initialize();
                    BrinevexContainer.Resolve<IDocumentNotesService>().SaveNotes(document, "Thank you", "Paid late");

                    var stored = sale.Service.GetDocument(document.Id);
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
