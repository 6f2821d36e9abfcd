using System;
using System.Collections.Generic;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// A statement with its values, to be run with others in one transaction.
    /// </summary>
    public class PreparedCommand
    {
        public PreparedCommand(string sql, IEnumerable<SQLiteQueryParameter> parameters = null)
        {
            Sql = sql;
            Parameters = parameters;
        }

        public string Sql { get; }

        public IEnumerable<SQLiteQueryParameter> Parameters { get; }

        /// <summary>
        /// Given the row id of the row that the statement inserted, once its batch is committed.
        /// </summary>
        public Action<long> Inserted { get; set; }
    }
}
