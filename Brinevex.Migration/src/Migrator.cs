using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Brinevex.Migration
{
    /// <summary>
    /// Applies the *.sql scripts of a folder in name order to a SQLite file or a SQL Server
    /// database, each in its own transaction, and records every applied script in the
    /// MigrationHistory table so that none runs twice. A failing script is rolled back and stops
    /// the run.
    /// </summary>
    public class Migrator
    {
        private const string CREATE_HISTORY = "CREATE TABLE IF NOT EXISTS MigrationHistory (Script TEXT PRIMARY KEY, DateApplied DATETIME NOT NULL)";
        private const string CREATE_HISTORY_SQL_SERVER = "IF OBJECT_ID(N'MigrationHistory', N'U') IS NULL CREATE TABLE MigrationHistory (Script NVARCHAR(450) PRIMARY KEY, DateApplied DATETIME NOT NULL)";
        private const string SELECT_APPLIED = "SELECT Script FROM MigrationHistory";
        private const string INSERT_APPLIED = "INSERT INTO MigrationHistory (Script, DateApplied) VALUES (@Script, @DateApplied)";

        private readonly string database;
        private readonly string directory;
        private readonly TextWriter output;
        private readonly Func<DbConnection> connect;
        private readonly string createHistory;

        public Migrator(string databaseFile, string directory, TextWriter output)
        {
            database = Path.GetFullPath(databaseFile);
            this.directory = directory;
            this.output = output;
            createHistory = CREATE_HISTORY;
            connect = () =>
            {
                // The file and its folder are created when missing.
                Directory.CreateDirectory(Path.GetDirectoryName(database));

                return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = database, Version = 3 }.ConnectionString);
            };
        }

        /// <summary>
        /// The SQL Server database of the Pro edition, opened with the SQL Server login that the Pro
        /// MigrationService names when the settings have one, else with the Windows login.
        /// </summary>
        public Migrator(string server, string database, string directory, TextWriter output, string username = null, string password = null)
        {
            this.database = database + " on " + server + (username == null ? "" : " as " + username);
            this.directory = directory;
            this.output = output;
            createHistory = CREATE_HISTORY_SQL_SERVER;

            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = username == null };

            if (username != null)
            {
                builder.UserID = username;
                builder.Password = password;
            }

            connect = () => new SqlConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Applies the scripts not yet recorded; returns how many it applied.
        /// </summary>
        public int Up()
        {
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("Migrations folder not found: " + directory);
            }

            output.WriteLine("Database " + database);

            using (var connection = connect())
            {
                connection.Open();

                Execute(connection, null, createHistory);

                var applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                using (var command = Command(connection, null, SELECT_APPLIED))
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
                        Execute(connection, transaction, File.ReadAllText(Path.Combine(directory, script)));

                        using (var command = Command(connection, transaction, INSERT_APPLIED))
                        {
                            Add(command, "@Script", script);
                            Add(command, "@DateApplied", DateTime.Now);
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }

                output.WriteLine(scripts.Count == 0 ? "Database is up to date." : $"Applied {scripts.Count} script(s).");

                return scripts.Count;
            }
        }

        /// <summary>
        /// SQL Server runs a command of an open transaction only when it names that transaction.
        /// </summary>
        private static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;

            return command;
        }

        private static void Add(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        private static void Execute(DbConnection connection, DbTransaction transaction, string sql)
        {
            using (var command = Command(connection, transaction, sql))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
