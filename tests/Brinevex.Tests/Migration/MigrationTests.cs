/*
 * Runs the built migration program as a separate dotnet process and checks its exit code, its
 * standard output lines and the SQLite database it leaves behind. Each test gets its own temporary
 * folder, which Dispose deletes. Run quotes each argument and hands the line to Start, which finds
 * migration.dll under the source root's Brinevex.Migration/bin folder and starts it. Select then
 * reads the first column of a query from the resulting database. The two Pro tests change the
 * shared Configuration<Config> singleton and put the old values back in finally, which is why the
 * class joins the "Pro settings" xUnit collection and does not run in parallel with the other
 * tests in it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brinevex.Networking;
using Brinevex.Networking.Services;
using Brinevex.Pos.Core;
using Xunit;

namespace Brinevex.Tests.Migration
{
    /// <summary>
    /// Runs the built migration program (dotnet migration.dll) as MigrationsTask does.
    /// </summary>
    [Collection("Pro settings")]
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// Computed once for the process by walking up from the test's output folder.
        /// </summary>
        private static readonly string Root = FindRoot();
        private static readonly string LiteScripts = Path.Combine(Root, "Brinevex.Storage.Local", "Migrations", "Lite");

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets a fresh, empty
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("migration").FullName;

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database file open, and an open file would
            // make the recursive delete fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpCreatesTheDatabaseAndAppliesEachScriptOnce()
        {
            var database = Path.Combine(folder, "Data", "pos.db");
            // The expected order is the file names sorted ordinally, ignoring case. The "Applying
            // " lines and the MigrationHistory rows are compared against this list.
            var scripts = Directory.GetFiles(LiteScripts, "*.sql").Select(Path.GetFileName).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();

            var (exitCode, output) = Run("up", "-database", database, "-dir", LiteScripts);

            Assert.Equal(0, exitCode);
            // Substring(9) strips the nine characters of "Applying ", leaving just the script
            // name.
            Assert.Equal(scripts, output.Where(x => x.StartsWith("Applying ")).Select(x => x.Substring(9)).ToList());
            Assert.Equal(scripts, Select<string>(database, "SELECT Script FROM MigrationHistory ORDER BY Script"));
            Assert.Equal(new[] { "Admin" }, Select<string>(database, "SELECT FirstName FROM User"));

            (exitCode, output) = Run("up", "-database", database, "-dir", LiteScripts);

            // The second run on the same database applies nothing and adds no history rows, so a
            // script that is already recorded is skipped.
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain(output, x => x.StartsWith("Applying "));
            Assert.Equal(scripts.Count, Select<long>(database, "SELECT COUNT(*) FROM MigrationHistory").Single());
        }

        [Fact]
        public void FailingScriptIsRolledBackUnrecordedAndStopsTheRun()
        {
            var database = Path.Combine(folder, "test.db");
            var scripts = Directory.CreateDirectory(Path.Combine(folder, "scripts")).FullName;
            File.WriteAllText(Path.Combine(scripts, "0001_Good.sql"), "CREATE TABLE A (Id INTEGER);");
            // This script creates B and then fails on a missing table. The test expects B to be
            // gone, so the whole script was rolled back, and 0003 to never run.
            File.WriteAllText(Path.Combine(scripts, "0002_Bad.sql"), "CREATE TABLE B (Id INTEGER); INSERT INTO Missing VALUES (1);");
            File.WriteAllText(Path.Combine(scripts, "0003_Later.sql"), "CREATE TABLE C (Id INTEGER);");

            var (exitCode, output) = Run("up", "-database", database, "-dir", scripts);

            Assert.NotEqual(0, exitCode);
            Assert.Contains(output, x => x.Contains("Missing"));
            Assert.Equal(new[] { "0001_Good.sql" }, Select<string>(database, "SELECT Script FROM MigrationHistory"));
            // Only A and the history table exist: B was rolled back and C was never created.
            Assert.Equal(new[] { "A", "MigrationHistory" }, Select<string>(database, "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name"));
        }

        [Fact]
        public void MissingArgumentExitsNonZero()
        {
            // With -dir left out, the program prints one Usage line, exits with 1 and creates no
            // database file.
            var (exitCode, output) = Run("up", "-database", Path.Combine(folder, "pos.db"));

            Assert.Equal(1, exitCode);
            Assert.StartsWith("Usage:", output.Single());
            Assert.False(File.Exists(Path.Combine(folder, "pos.db")));
        }

        /// <summary>
        /// The Pro edition's MigrationService names the SQL Server and database of the Pro settings
        /// and the program's Migrations/Pro folder. No SQL Server runs here, so the run ends failing
        /// to open that database, after the folder was found.
        /// </summary>
        [Fact]
        public void TheProMigrationServicesArgumentsNameTheSqlServerDatabaseToMigrate()
        {
            // The singleton is shared across the whole process, so its values are captured here
            // and restored in finally.
            var config = Configuration<Config>.Instance;
            var (server, database) = (config.Server, config.Database);
            try
            {
                (config.Server, config.Database) = (@"(localdb)\MSSQLLocalDB", "Pos");

                // Start is used rather than Run because GetMigrationArguments returns a command
                // line that is already formed, and Run would quote all of it as a single argument.
                var (exitCode, output) = Start("up " + new MigrationService().GetMigrationArguments());

                Assert.Equal(1, exitCode);
                Assert.Equal(@"Database Pos on (localdb)\MSSQLLocalDB", output[0]);
                Assert.StartsWith("Migration failed: ", output[1]);
                // This line shows that the Pro migrations folder was resolved, so the failure came
                // later, when the database was opened.
                Assert.DoesNotContain("Migrations folder not found", output[1]);
            }
            finally
            {
                (config.Server, config.Database) = (server, database);
            }
        }

        /// <summary>
        /// A till set to a SQL Server login: the arguments carry it, and migration.exe takes that form
        /// and opens the database with it.
        /// </summary>
        [Fact]
        public void TheProMigrationServicesArgumentsCarryTheSqlServerLoginOfTheSettings()
        {
            var config = Configuration<Config>.Instance;
            var (server, database, username, password) = (config.Server, config.Database, config.Username, config.Password);
            try
            {
                (config.Server, config.Database, config.Username, config.Password) = (@"(localdb)\MSSQLLocalDB", "Pos", "till", "secret");

                var (exitCode, output) = Start("up " + new MigrationService().GetMigrationArguments());

                Assert.Equal(1, exitCode);
                // When the settings carry a username, the first output line adds "as" followed by
                // the login.
                Assert.Equal(@"Database Pos on (localdb)\MSSQLLocalDB as till", output[0]);
                Assert.StartsWith("Migration failed: ", output[1]);
            }
            finally
            {
                (config.Server, config.Database, config.Username, config.Password) = (server, database, username, password);
            }
        }

        /// <summary>
        /// Each argument is wrapped in double quotes, so a path that contains spaces stays one
        /// argument.
        /// </summary>
        private static (int, List<string>) Run(params string[] args) => Start(string.Join(" ", args.Select(x => $"\"{x}\"")));

        /// <summary>
        /// Starts the program with the arguments as one command line, as MigrationsTask does.
        /// </summary>
        private static (int, List<string>) Start(string arguments)
        {
            // Trimming the trailing separator makes the two GetFileName calls return the last two
            // folder names. For example, ".../bin/Debug/fw/" becomes "Debug" and "fw", which leads
            // to Root/Brinevex.Migration/bin/Debug/fw/migration.dll.
            var baseDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var program = Path.Combine(Root, "Brinevex.Migration", "bin", Path.GetFileName(Path.GetDirectoryName(baseDirectory)), Path.GetFileName(baseDirectory), "migration.dll");
            // The host named by DOTNET_HOST_PATH is used when that variable is set; otherwise
            // dotnet is taken from the PATH. Only standard output is redirected.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"\"{program}\" {arguments}") { RedirectStandardOutput = true, UseShellExecute = false };

            using (var process = Process.Start(start))
            {
                // All output is read before waiting, because a child process that fills the pipe
                // buffer would block while the test waited for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));

                // Empty lines are dropped, so indexes such as output[1] count only lines that have
                // text.
                return (process.ExitCode, output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList());
            }
        }

        /// <summary>
        /// Opens a new connection on each call and returns the first column of every row.
        /// </summary>
        private static List<T> Select<T>(string database, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + database))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    var result = new List<T>();

                    while (reader.Read())
                    {
                        // This is an unboxing cast, so T must match the stored type exactly.
                        // SQLite integers arrive as long, which is why COUNT(*) is read as long.
                        result.Add((T)reader.GetValue(0));
                    }

                    return result;
                }
            }
        }

        private static string FindRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);

            // Stops at the first ancestor folder that contains Brinevex.Migration.
            while (!Directory.Exists(Path.Combine(directory.FullName, "Brinevex.Migration")))
            {
                directory = directory.Parent;
            }

            return directory.FullName;
        }
    }
}
