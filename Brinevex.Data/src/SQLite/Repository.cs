using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// Base of the SQLite repositories; each call opens the data file anew, so the repository
    /// holds no connection between calls.
    /// </summary>
    public abstract class Repository : IDataRepository
    {
        public string DataFile { get; set; }

        /// <summary>
        /// Runs the statement and returns the number of rows it changed.
        /// </summary>
        protected int Execute(string sql, params SQLiteQueryParameter[] parameters)
        {
            return Execute(sql, (IEnumerable<SQLiteQueryParameter>)parameters);
        }

        protected int Execute(string sql, IEnumerable<SQLiteQueryParameter> parameters)
        {
            return Execute(sql, parameters, out _);
        }

        /// <summary>
        /// Runs the statement and gives the row id of the row it inserted.
        /// </summary>
        protected int Execute(string sql, IEnumerable<SQLiteQueryParameter> parameters, out long lastInsertRowId)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Execute(sql, parameters, null, out lastInsertRowId);
            }
        }

        protected int Execute(string sql, SQLiteQueryParameter parameter1, SQLiteQueryParameter parameter2, out long lastInsertRowId)
        {
            return Execute(sql, new[] { parameter1, parameter2 }, out lastInsertRowId);
        }

        /// <summary>
        /// Runs the commands in order in one transaction: when one fails, none is kept.
        /// </summary>
        protected void Execute(IEnumerable<PreparedCommand> commands)
        {
            using (var connector = new Connector(DataFile))
            {
                connector.Execute(commands);
            }
        }

        /// <summary>
        /// The first column of the first row, or the default when there is no row or it is NULL.
        /// </summary>
        protected T Get<T>(string sql, params SQLiteQueryParameter[] parameters)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.SelectValue<T>(sql, parameters);
            }
        }

        /// <summary>
        /// The first row mapped, or the default when there is none.
        /// </summary>
        protected T Get<T>(string sql, IRowMapper<T> mapper)
        {
            return Get(sql, null, mapper);
        }

        protected T Get<T>(string sql, SQLiteQueryParameter[] parameters, IRowMapper<T> mapper)
        {
            return Query(sql, parameters, reader => reader.Read() ? mapper.Map(reader) : default);
        }

        /// <summary>
        /// The first column of every row.
        /// </summary>
        protected IEnumerable<T> GetList<T>(string sql, params SQLiteQueryParameter[] parameters)
        {
            return Query(sql, parameters, DataMapper.Read<T>);
        }

        protected IEnumerable<T> GetList<T>(string sql, IRowMapper<T> mapper)
        {
            return GetList(sql, null, mapper);
        }

        protected IEnumerable<T> GetList<T>(string sql, SQLiteQueryParameter[] parameters, IRowMapper<T> mapper)
        {
            return Query(sql, parameters, reader =>
            {
                var result = new List<T>();

                while (reader.Read())
                {
                    result.Add(mapper.Map(reader));
                }

                return result;
            });
        }

        protected IEnumerable<T> GetList<T>(string sql, IDataExtractor<T> extractor)
        {
            return GetList(sql, null, extractor);
        }

        protected IEnumerable<T> GetList<T>(string sql, SQLiteQueryParameter[] parameters, IDataExtractor<T> extractor)
        {
            return Query(sql, parameters, reader => extractor.Extract(reader).ToList());
        }

        protected IEnumerable<T> GetList<T, TArgs>(string sql, IDataExtractor<T, TArgs> extractor, TArgs args)
        {
            return Query(sql, null, reader => extractor.Extract(reader, args).ToList());
        }

        private TResult Query<TResult>(string sql, SQLiteQueryParameter[] parameters, Func<SQLiteDataReader, TResult> read)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Query(sql, parameters, read);
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
