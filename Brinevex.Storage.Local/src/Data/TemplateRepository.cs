/*
 * Keeps named text templates in the Template table, keyed by Name. It reads a value by exact name
 * or with a fallback name, lists templates by name prefix, deletes by name, and saves with an
 * update-then-insert.
 */
using Brinevex.Pos.Facade.Persistence;
using System.Linq;
using Brinevex.Storage.Local.Data.RowMappers;
using System.Collections.Generic;
using Brinevex.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
    internal class TemplateRepository : Repository, ITemplateRepository
    {
        private static readonly string INSERT_TEMPLATE = "INSERT INTO Template (Name, Value) VALUES (:Name, :Value)";
        private static readonly string UPDATE_TEMPLATE = "UPDATE Template SET Value=:Value WHERE Name=:Name";

        private static readonly string SELECT_TEMPLATE = "SELECT Value FROM Template WHERE Name = :Name";
        /// <summary>
        /// The CASE selects :Name when a row with that name exists and :Fallback otherwise, so both
        /// lookups happen in one query. If neither name exists, no row is returned.
        /// </summary>
        private static readonly string SELECT_TEMPLATE_WITH_FALLBACK = "SELECT Value FROM Template WHERE Name = CASE WHEN EXISTS(SELECT 1 FROM Template WHERE Name=:Name) THEN :Name ELSE :Fallback END";

        private static readonly string DELETE = "DELETE FROM Template WHERE Name= :Name";

        private static readonly string SEARCH = "SELECT Name, Value FROM Template WHERE Name LIKE :Name";

        private static readonly StringTupleRowMapper stringTupleRowMapper = new StringTupleRowMapper();

        public void Delete(string name)
        {
            Execute(DELETE, SQLiteQueryParameter.Single("Name", name));
        }

        public List<System.Tuple<string, string>> FindTemplates(string prefix)
        {
            // The prefix becomes a LIKE pattern with a trailing %, so any % or _ inside the prefix
            // also acts as a wildcard. SQLite's LIKE ignores ASCII letter case by default.
            return GetList(
                SEARCH,
                SQLiteQueryParameter.Single("Name", prefix + '%'),
                stringTupleRowMapper).ToList();
        }

        public string GetTemplate(string name)
        {
            return Get<string>(SELECT_TEMPLATE, SQLiteQueryParameter.Single("Name", name));
        }

        public string GetTemplate(string name, string fallback)
        {
            return Get<string>(
                    SELECT_TEMPLATE_WITH_FALLBACK,
                    new[] { new SQLiteQueryParameter("Name", name),
                            new SQLiteQueryParameter("Fallback", fallback) });
        }

        public void SaveTemplate(string name, string value)
        {
            var parameters = new[] { new SQLiteQueryParameter("Name", name),
                                     new SQLiteQueryParameter("Value", value) };

            // The update's affected row count decides the path. Zero means no template has this
            // name, so the same parameters are reused for the insert.
            if (Execute(UPDATE_TEMPLATE, parameters) == 0)
            {
                Execute(
                    INSERT_TEMPLATE, parameters);
            }
        }
    }
}
