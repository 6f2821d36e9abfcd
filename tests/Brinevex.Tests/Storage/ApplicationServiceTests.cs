/*
 * Exercises backup and reset of ApplicationService on a database file that LiteDatabase provides
 * and disposes. A backup taken before a reset still holds a saved product, and copying it over the
 * emptied file brings that product back. A backup with a null path is written into a Backup folder
 * beside the database.
 */
using System.IO;
using System.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    public class ApplicationServiceTests
    {
        [Fact]
        public void BackupRestoresTheDataAfterAReset()
        {
            using (var db = new LiteDatabase())
            {
                var product = new Product { Name = "Cola", Price = 2m };
                new ProductService(db.File).Save(product);
                var service = new ApplicationService(db.File);
                var backup = Path.Combine(db.Folder, "backup" + service.BackupFileExtension);

                // The backup is taken before the reset, so the product must survive only in the
                // backup file.
                var result = service.BackupDatabase(backup);
                service.ResetDatabase(true, true);

                Assert.True(result.Success);
                Assert.False(new ProductService(db.File).HasProducts());
                // Opening the backup file directly with ProductService shows it is a readable
                // database of its own.
                Assert.Equal("Cola", new ProductService(backup).GetProduct(product.Id).Name);

                // Pooled SQLite connections can keep the file open, so they are closed before the
                // file is overwritten.
                SQLiteConnection.ClearAllPools();
                File.Copy(backup, db.File, true);

                Assert.Equal("Cola", new ProductService(db.File).GetProduct(product.Id).Name);
            }
        }

        [Fact]
        public void BackupWithoutPathGoesToTheBackupFolderBesideTheDatabase()
        {
            using (var db = new LiteDatabase())
            {
                // A null path lets the service pick the file name, and the test checks only its
                // folder and that the file exists.
                var result = new ApplicationService(db.File).BackupDatabase(null);

                Assert.Equal(Path.Combine(db.Folder, "Backup"), Path.GetDirectoryName(result.Path));
                Assert.True(File.Exists(result.Path));
            }
        }
    }
}
