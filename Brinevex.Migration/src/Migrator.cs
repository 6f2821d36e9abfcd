using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Brinevex.Migration
{
    /// <summary>
    /// Applies the *.sql scripts of a folder in name order to a SQLite file, each in its own
    /// transaction, and records every applied script in the MigrationHistory table so that none
    /// runs twice. A failing script is rolled back and stops the run.
    /// </summary>
    public class Migrator
    {
        private const string CREATE_HISTORY = "CREATE TABLE IF NOT EXISTS MigrationHistory (Script TEXT PRIMARY KEY, DateApplied DATETIME NOT NULL)";
        private const string SELECT_APPLIED = "SELECT Script FROM MigrationHistory";
        private const string INSERT_APPLIED = "INSERT INTO MigrationHistory (Script, DateApplied) VALUES (@Script, @DateApplied)";

        private readonly string databaseFile;
        private readonly string directory;
        private readonly TextWriter output;

        public Migrator(string databaseFile, string directory, TextWriter output)
        {
            this.databaseFile = Path.GetFullPath(databaseFile);
            this.directory = directory;
            this.output = output;
        }

        /// <summary>
        /// Creates the file and its folder when missing, then applies the scripts not yet
        /// recorded; returns how many it applied.
        /// </summary>
        public int Up()
        {
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("Migrations folder not found: " + directory);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(databaseFile));

            output.WriteLine("Database " + databaseFile);

            using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = databaseFile, Version = 3 }.ConnectionString))
            {
                connection.Open();

                Execute(connection, CREATE_HISTORY);

                var applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                using (var command = new SQLiteCommand(SELECT_APPLIED, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        applied.Add(reader.GetString(0));
                    }
                }

                var scripts = Directory.GetFiles(directory, "*.sql")
                    .Select(Path.GetFileName)
                    .Where(x => !applied.Contains(x))
                    .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                foreach (var script in scripts)
                {
                    output.WriteLine("Applying " + script);

                    using (var transaction = connection.BeginTransaction())
                    {
                        Execute(connection, File.ReadAllText(Path.Combine(directory, script)));

                        using (var command = new SQLiteCommand(INSERT_APPLIED, connection))
                        {
                            command.Parameters.AddWithValue("@Script", script);
                            command.Parameters.AddWithValue("@DateApplied", DateTime.Now);
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }

                output.WriteLine(scripts.Count == 0 ? "Database is up to date." : $"Applied {scripts.Count} script(s).");

                return scripts.Count;
            }
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
