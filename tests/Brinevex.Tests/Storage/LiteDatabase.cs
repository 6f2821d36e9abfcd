using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Brinevex.Tests.Storage
{
    /// <summary>
    /// A database file made by the Lite migration scripts, run in name order, in its own folder.
    /// </summary>
    public sealed class LiteDatabase : IDisposable
    {
        public LiteDatabase()
        {
            File = Path.Combine(Folder, "pos.db");

            var root = new DirectoryInfo(AppContext.BaseDirectory);

            while (!Directory.Exists(Path.Combine(root.FullName, "Brinevex.Storage.Local")))
            {
                root = root.Parent;
            }

            using (var connection = new SQLiteConnection("Data Source=" + File))
            {
                connection.Open();

                foreach (var script in Directory.GetFiles(Path.Combine(root.FullName, "Brinevex.Storage.Local", "Migrations", "Lite"), "*.sql").OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    using (var command = new SQLiteCommand(System.IO.File.ReadAllText(script), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public string Folder { get; } = Directory.CreateTempSubdirectory("lite").FullName;

        public string File { get; }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();

            // Work that a test started in the background (a report sent) may write to the
            // database a moment longer.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(Folder, true);
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    System.Threading.Thread.Sleep(100);
                    SQLiteConnection.ClearAllPools();
                }
            }
        }
    }
}
