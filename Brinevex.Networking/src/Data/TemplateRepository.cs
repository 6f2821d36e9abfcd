/*
 * Keeps named text templates in the Template table, offering lookup by name, lookup with a
 * fallback name, prefix search, delete and an update-or-insert save; each method is a single
 * parameterized statement run through the inherited Repository helpers.
 */
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Facade.Persistence;
using System;
using System.Collections.Generic;

namespace Brinevex.Networking.Data
{
    internal class TemplateRepository : Repository, ITemplateRepository
    {
        private static string INSERT_TEMPLATE = "INSERT INTO Template (Name, Value) VALUES (@Name, @Value)";
        private static string UPDATE_TEMPLATE = "UPDATE Template SET Value=@Value WHERE Name=@Name";
        private static string SELECT_TEMPLATE = "SELECT Value FROM Template WHERE Name=@Name";

        /// <summary>
        /// The CASE picks which name to read: asking for Name "A" with Fallback "B" returns A's
        /// value when a row named A exists, otherwise B's; if neither exists no row comes back.
        /// </summary>
        private static readonly string SELECT_TEMPLATE_WITH_FALLBACK = "SELECT Value FROM Template WHERE Name = CASE WHEN EXISTS(SELECT 1 FROM Template WHERE Name=@Name) THEN @Name ELSE @Fallback END";

        private static readonly string DELETE = "DELETE FROM Template WHERE Name= @Name";

        private static readonly string SEARCH = "SELECT Name, Value FROM Template WHERE Name LIKE @Name";

        private static readonly StringTupleRowMapper stringTupleRowMapper = new StringTupleRowMapper();

        public void Delete(string name)
        {
            Execute(DELETE, QueryParameter.Single("Name", name));
        }

        public List<Tuple<string, string>> FindTemplates(string prefix)
        {
            // The prefix gets a trailing % for LIKE, so "rcpt" matches both "rcpt" and "rcpt2";
            // any % or _ inside the prefix also acts as a wildcard.
            return GetList(SEARCH, QueryParameter.Single("Name", prefix + "%"), stringTupleRowMapper) as List<Tuple<string, string>>;
        }

        public string GetTemplate(string name)
        {
            return Get<string>(SELECT_TEMPLATE, QueryParameter.Single("Name", name));
        }

        public string GetTemplate(string name, string fallback)
        {
            return Get<string>(SELECT_TEMPLATE_WITH_FALLBACK,
                new QueryParameter("Name", name),
                new QueryParameter("Fallback", fallback));
        }

        public void SaveTemplate(string name, string value)
        {
            var parameters = new[] { new QueryParameter("Name", name), new QueryParameter("Value", value)};

            // Updates first and inserts only when the update touched zero rows, so an existing
            // name is overwritten rather than duplicated.
            if (Execute(UPDATE_TEMPLATE, parameters) == 0)
            {
                Execute(INSERT_TEMPLATE, parameters);
            }
        }
    }
}
