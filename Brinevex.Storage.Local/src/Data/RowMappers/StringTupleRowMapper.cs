/*
 * Reads the first two columns of every row as strings into a list of pairs; an empty reader
 * returns an empty list.
 */
using Brinevex.Data.SQLite;
using System;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    internal class StringTupleRowMapper : IDataExtractor<Tuple<string, string>>
    {
        public IEnumerable<Tuple<string, string>> Extract(IDataReader reader)
        {
            var result = new List<Tuple<string, string>>();

            while (reader.Read())
            {
                result.Add(new Tuple<string, string>(reader.GetString(0), reader.GetString(1)));
            }

            return result;
        }
    }
}
