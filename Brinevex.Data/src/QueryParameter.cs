/*
 * Bind runs before each statement and rewrites the SQL text as it binds. For each parameter it
 * finds the placeholder in the text and adds one command parameter per value, or one per item for
 * a list. CommandText is assigned only at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Brinevex.Data
{
    /// <summary>
    /// A named value for a statement. The name is given without its prefix and matches the
    /// statement's placeholder in any case; a list value (not a string or byte array) stands for
    /// one placeholder per item, as used inside IN (...).
    /// </summary>
    public class QueryParameter
    {
        public QueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }

        /// <summary>
        /// Subclasses override this to force a column type; null lets the provider infer the type
        /// from the value.
        /// </summary>
        internal virtual DbType? DbType => null;

        public static QueryParameter[] Single(string name, object value)
        {
            return new[] { new QueryParameter(name, value) };
        }

        internal static void Bind(IDbCommand command, string sql, IEnumerable<QueryParameter> parameters)
        {
            foreach (var parameter in parameters ?? Array.Empty<QueryParameter>())
            {
                // The \b keeps "@Id" from matching inside "@Ids"; group 1 keeps the prefix, which
                // may be @, : or $, for the rebuilt names.
                var match = Regex.Match(sql, @"([@:$])(" + Regex.Escape(parameter.Name) + @")\b", RegexOptions.IgnoreCase);
                // The statement's own spelling is bound; when no placeholder matches, the given
                // name is bound unchanged.
                var name = match.Success ? match.Groups[2].Value : parameter.Name;

                // Strings and byte arrays are enumerable but stand for one value each.
                if (match.Success && parameter.Value is IEnumerable items && !(parameter.Value is string) && !(parameter.Value is byte[]))
                {
                    var names = new List<string>();

                    foreach (var item in items)
                    {
                        // For "@Ids" with the items 3 and 7, the text gets "@Ids0, @Ids1" and the
                        // parameters Ids0=3 and Ids1=7.
                        names.Add(match.Groups[1].Value + name + names.Count);
                        Add(command, name + (names.Count - 1), item, parameter.DbType);
                    }

                    // Every occurrence of the placeholder is replaced; an empty list gives NULL,
                    // so IN (NULL) matches no row.
                    sql = Regex.Replace(sql, Regex.Escape(match.Value) + @"\b", names.Count == 0 ? "NULL" : string.Join(", ", names), RegexOptions.IgnoreCase);
                }
                else
                {
                    Add(command, name, parameter.Value, parameter.DbType);
                }
            }

            command.CommandText = sql;
        }

        private static void Add(IDbCommand command, string name, object value, DbType? type)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // Null is sent as DBNull, and an enum as its underlying number, so a member whose
            // value is 2 is stored as 2.
            parameter.Value = value == null ? DBNull.Value : value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;

            if (type.HasValue)
            {
                parameter.DbType = type.Value;
            }

            command.Parameters.Add(parameter);
        }
    }
}
