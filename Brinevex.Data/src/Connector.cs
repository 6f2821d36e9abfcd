using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Brinevex.Data.Exceptions;

namespace Brinevex.Data
{
    /// <summary>
    /// Runs statements on SQL Server. Given a transaction, a statement runs on its connection;
    /// otherwise on the connector's own connection to <see cref="ConnectionString"/>, opened at
    /// the first statement and closed on Dispose. A broken constraint is thrown as
    /// <see cref="DataConstraintException"/>.
    /// </summary>
    public class Connector : IDisposable
    {
        private SqlConnection connection;

        /// <summary>
        /// The database of the application, set by <see cref="Connect"/>.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Opens the database and makes it the application's one; without a user name the
        /// Windows login is used. Throws when the database cannot be opened.
        /// </summary>
        public void Connect(string server, string database, string userName, string password)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, MultipleActiveResultSets = true };

            if (string.IsNullOrEmpty(userName))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password;
            }

            var opened = new SqlConnection(builder.ConnectionString);
            opened.Open();

            Dispose();
            connection = opened;
            ConnectionString = builder.ConnectionString;
        }

        public int Execute(string sql, IEnumerable<QueryParameter> parameters = null, SqlTransaction transaction = null)
        {
            return Run(sql, parameters, null, transaction, command => command.ExecuteNonQuery());
        }

        public int Execute(string sql, QueryParameter parameter1, QueryParameter parameter2, SqlTransaction transaction)
        {
            return Execute(sql, new[] { parameter1, parameter2 }, transaction);
        }

        /// <summary>
        /// Runs the statement on the connector's own connection and closes that connection
        /// afterwards when <paramref name="closeConnection"/> is true.
        /// </summary>
        public int Execute(string sql, IEnumerable<QueryParameter> parameters, bool closeConnection)
        {
            try
            {
                return Execute(sql, parameters);
            }
            finally
            {
                if (closeConnection)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// The first column of the first row, or the default when there is no row or it is NULL.
        /// </summary>
        public T SelectValue<T>(string sql, IEnumerable<QueryParameter> parameters = null, SqlConnection connection = null, SqlTransaction transaction = null)
        {
            return Run(sql, parameters, connection, transaction, command => DataMapper.Convert<T>(command.ExecuteScalar()));
        }

        /// <summary>
        /// The first column of each row for a plain type, else one object per row filled by column
        /// name.
        /// </summary>
        public IEnumerable<T> Select<T>(string sql, IEnumerable<QueryParameter> parameters = null, SqlTransaction transaction = null)
        {
            return Query(sql, parameters, transaction, DataMapper.Read<T>);
        }

        public IEnumerable<T> Select<T>(string sql, IEnumerable<QueryParameter> parameters, IRowMapper<T> mapper, SqlTransaction transaction = null)
        {
            return Query(sql, parameters, transaction, reader =>
            {
                var result = new List<T>();

                while (reader.Read())
                {
                    result.Add(mapper.Map(reader));
                }

                return result;
            });
        }

        public IEnumerable<T> SelectEntities<T>(string sql, IEnumerable<QueryParameter> parameters = null)
        {
            return Select<T>(sql, parameters);
        }

        /// <summary>
        /// The object of the first row, or null when there is none.
        /// </summary>
        public T SelectEntity<T>(string sql, IEnumerable<QueryParameter> parameters = null)
        {
            return Select<T>(sql, parameters).FirstOrDefault();
        }

        internal TResult Query<TResult>(string sql, IEnumerable<QueryParameter> parameters, SqlTransaction transaction, Func<SqlDataReader, TResult> read)
        {
            return Run(sql, parameters, null, transaction, command =>
            {
                using (var reader = command.ExecuteReader())
                {
                    return read(reader);
                }
            });
        }

        private TResult Run<TResult>(string sql, IEnumerable<QueryParameter> parameters, SqlConnection connection, SqlTransaction transaction, Func<SqlCommand, TResult> run)
        {
            using (var command = new SqlCommand())
            {
                command.Connection = transaction?.Connection ?? connection ?? Open();
                command.Transaction = transaction;
                QueryParameter.Bind(command, sql, parameters);

                try
                {
                    return run(command);
                }
                catch (SqlException ex) when (ex.Number == 547 || ex.Number == 2601 || ex.Number == 2627)
                {
                    throw new DataConstraintException(ex.Message, ex);
                }
            }
        }

        private SqlConnection Open()
        {
            if (connection == null)
            {
                connection = new SqlConnection(ConnectionString);
                connection.Open();
            }

            return connection;
        }

        public void Dispose()
        {
            connection?.Dispose();
            connection = null;
        }
    }
}
