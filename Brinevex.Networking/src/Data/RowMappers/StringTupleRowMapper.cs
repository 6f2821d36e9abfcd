/*
 * Reads every remaining row of a data reader into a list of string pairs. Column 0 becomes the
 * first item and column 1 the second, and any further columns are ignored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brinevex.Data;



namespace Brinevex.Networking.Data.RowMappers
{
    internal class StringTupleRowMapper : IDataExtractor<Tuple<string, string>>
    {
        public IEnumerable<Tuple<string, string>> Extract(IDataReader reader)
        {
            var settings = new List<Tuple<string, string>>();

            while (reader.Read())
            {
                settings.Add(new Tuple<string, string>(reader.GetString(0), reader.GetString(1)));
            }

            return settings;
        }
    }
}
