using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Brinevex.Common.Logging;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// Runs statements on a SQLite database file with foreign keys enforced. Given a connection, a
    /// statement runs on it (and so inside its transaction); otherwise on the connector's own
    /// connection, opened at the first statement and closed on Dispose.
    /// </summary>
    public class Connector : IDisposable
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(Connector));

        private string connectionString;
        private SQLiteConnection connection;

        public Connector(string dataFile)
        {
            connectionString = GetConnectionString(dataFile);
        }

        /// <summary>
        /// The database of the application, set by <see cref="Connect"/>.
        /// </summary>
        public static string ConnectionString { get; private set; }

        /// <summary>
        /// Opens the file and reads its schema; on success the file becomes the application's
        /// database. False when the file is no SQLite database or cannot be opened.
        /// </summary>
        public bool Connect(string dataFile)
        {
            Dispose();
            connectionString = GetConnectionString(dataFile);

            try
            {
                SelectValue<long>("SELECT COUNT(*) FROM sqlite_master");
            }
            catch (SQLiteException ex)
            {
                logger.Error("Cannot open database " + dataFile, ex);
                Dispose();

                return false;
            }

            ConnectionString = connectionString;

            return true;
        }

        /// <summary>
        /// A new, closed connection to the file.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(connectionString);
        }

        public int Execute(string sql, IEnumerable<SQLiteQueryParameter> parameters, SQLiteConnection connection)
        {
            return Run(sql, parameters, connection, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the statement and gives the row id of the last row inserted on the connection.
        /// </summary>
        public int Execute(string sql, IEnumerable<SQLiteQueryParameter> parameters, SQLiteConnection connection, out long lastInsertRowId)
        {
            var result = Execute(sql, parameters, connection);
            lastInsertRowId = (connection ?? Open()).LastInsertRowId;

            return result;
        }

        /// <summary>
        /// The first column of the first row, or the default when there is no row or it is NULL.
        /// </summary>
        public T SelectValue<T>(string sql, params SQLiteQueryParameter[] parameters)
        {
            return Run(sql, parameters, null, command => DataMapper.Convert<T>(command.ExecuteScalar()));
        }

        /// <summary>
        /// As above, on the given connection, so that it sees the rows of its open transaction.
        /// </summary>
        public T SelectValue<T>(string sql, IEnumerable<SQLiteQueryParameter> parameters, SQLiteConnection connection)
        {
            return Run(sql, parameters, connection, command => DataMapper.Convert<T>(command.ExecuteScalar()));
        }

        /// <summary>
        /// The first column of each row for a plain type, else one object per row filled by column
        /// name.
        /// </summary>
        public IEnumerable<T> Select<T>(string sql, params SQLiteQueryParameter[] parameters)
        {
            return Query(sql, parameters, DataMapper.Read<T>);
        }

        /// <summary>
        /// The object of the first row, or null when there is none.
        /// </summary>
        public T SelectEntity<T>(string sql, params SQLiteQueryParameter[] parameters)
        {
            return Select<T>(sql, parameters).FirstOrDefault();
        }

        internal void Execute(IEnumerable<PreparedCommand> commands)
        {
            var open = Open();
            var inserted = new List<Action>();

            using (var transaction = open.BeginTransaction())
            {
                foreach (var command in commands)
                {
                    Execute(command.Sql, command.Parameters, open, out long id);
                    inserted.Add(() => command.Inserted?.Invoke(id));
                }

                transaction.Commit();
            }

            inserted.ForEach(x => x());
        }

        internal TResult Query<TResult>(string sql, IEnumerable<SQLiteQueryParameter> parameters, Func<SQLiteDataReader, TResult> read)
        {
            return Run(sql, parameters, null, command =>
            {
                using (var reader = command.ExecuteReader())
                {
                    return read(reader);
                }
            });
        }

        private TResult Run<TResult>(string sql, IEnumerable<SQLiteQueryParameter> parameters, SQLiteConnection connection, Func<SQLiteCommand, TResult> run)
        {
            using (var command = (connection ?? Open()).CreateCommand())
            {
                QueryParameter.Bind(command, sql, parameters);

                return run(command);
            }
        }

        private SQLiteConnection Open()
        {
            if (connection == null)
            {
                connection = GetConnection();
                connection.Open();
            }

            return connection;
        }

        private static string GetConnectionString(string dataFile)
        {
            return new SQLiteConnectionStringBuilder { DataSource = dataFile, Version = 3, ForeignKeys = true }.ConnectionString;
        }

        public void Dispose()
        {
            connection?.Dispose();
            connection = null;
        }
    }
}
