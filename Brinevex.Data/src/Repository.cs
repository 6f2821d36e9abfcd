using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Brinevex.Data
{
    /// <summary>
    /// Base of the SQL Server repositories; each call runs on a connection of its own to
    /// <see cref="Connector.ConnectionString"/>.
    /// </summary>
    public abstract class Repository
    {
        /// <summary>
        /// Runs the statement and returns the number of rows it changed.
        /// </summary>
        protected int Execute(string sql, params QueryParameter[] parameters)
        {
            return Execute(sql, (IEnumerable<QueryParameter>)parameters);
        }

        protected int Execute(string sql, IEnumerable<QueryParameter> parameters)
        {
            using (var connector = new Connector())
            {
                return connector.Execute(sql, parameters);
            }
        }

        /// <summary>
        /// The first column of the first row, or the default when there is no row or it is NULL.
        /// </summary>
        protected T Get<T>(string sql, params QueryParameter[] parameters)
        {
            return Get<T>(sql, (IEnumerable<QueryParameter>)parameters);
        }

        protected T Get<T>(string sql, IEnumerable<QueryParameter> parameters)
        {
            using (var connector = new Connector())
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

        protected T Get<T>(string sql, QueryParameter[] parameters, IRowMapper<T> mapper)
        {
            return Query(sql, parameters, reader => reader.Read() ? mapper.Map(reader) : default);
        }

        /// <summary>
        /// The first column of every row.
        /// </summary>
        protected IEnumerable<T> GetList<T>(string sql, params QueryParameter[] parameters)
        {
            return Query(sql, parameters, DataMapper.Read<T>);
        }

        protected IEnumerable<T> GetList<T>(string sql, IRowMapper<T> mapper)
        {
            return GetList(sql, null, mapper);
        }

        protected IEnumerable<T> GetList<T>(string sql, QueryParameter[] parameters, IRowMapper<T> mapper)
        {
            using (var connector = new Connector())
            {
                return connector.Select(sql, parameters, mapper);
            }
        }

        protected IEnumerable<T> GetList<T>(string sql, IDataExtractor<T> extractor)
        {
            return GetList(sql, null, extractor);
        }

        protected IEnumerable<T> GetList<T>(string sql, QueryParameter[] parameters, IDataExtractor<T> extractor)
        {
            return Query(sql, parameters, reader => extractor.Extract(reader).ToList());
        }

        protected IEnumerable<T> GetList<T, TArgs>(string sql, IDataExtractor<T, TArgs> extractor, TArgs args)
        {
            return Query(sql, null, reader => extractor.Extract(reader, args).ToList());
        }

        /// <summary>
        /// One object per row, filled by column name.
        /// </summary>
        protected IEnumerable<T> GetEntities<T>(string sql, params QueryParameter[] parameters)
        {
            return Query(sql, parameters, DataMapper.Read<T>);
        }

        protected T GetEntity<T>(string sql, params QueryParameter[] parameters)
        {
            return GetEntities<T>(sql, parameters).FirstOrDefault();
        }

        private static TResult Query<TResult>(string sql, QueryParameter[] parameters, Func<SqlDataReader, TResult> read)
        {
            using (var connector = new Connector())
            {
                return connector.Query(sql, parameters, null, read);
            }
        }
    }
}
