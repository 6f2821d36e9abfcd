/*
 * Stores and reads name/value application properties in an SQLite table, and copies the whole
 * database file to another path. Insert and GetById first check ApplicationPropertiesTableExists
 * and return false or null, without querying the table, when ApplicationProperty is absent. The
 * check result is cached in a static field shared by all instances. Backup opens raw
 * SQLiteConnection objects on DataFile and on the target path instead of using the repository
 * helpers.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using System;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    public class ApplicationPropertyRepository : DataRepository<ApplicationProperty>
    {
        #region SQL Queries
        
        private static readonly string SAVE_PROPERTY = "INSERT OR REPLACE INTO ApplicationProperty (Name, Value) VALUES (:Name, :Value)";
        private static readonly string SELECT_PROPERTY = "SELECT Name, Value FROM ApplicationProperty WHERE Name=:Name";
        private static readonly string APPLICATION_PROPERTY_TABLE_EXISTS = "SELECT name FROM sqlite_master WHERE type='table' AND name='ApplicationProperty'";
        #endregion

        /// <summary>
        /// Null until the first check; once true it stays true for the process, while a false
        /// result is checked again on every access.
        /// </summary>
        private static bool? _applicationTableExists;
        private bool ApplicationPropertiesTableExists
        {
            get
            {
                if (!_applicationTableExists.HasValue || !_applicationTableExists.Value)
                {
                    // The query returns the table name only when sqlite_master lists the table, so
                    // a non-null result means the table exists.
                    var value = this.Get<string>(APPLICATION_PROPERTY_TABLE_EXISTS);

                    _applicationTableExists = value != null;
                }

                return _applicationTableExists.Value;
            }
        }

        #region DataRepository<ApplicationProperty> Members

        public override bool Insert(ApplicationProperty property)
        {
            if (!ApplicationPropertiesTableExists)
                return false;

            // INSERT OR REPLACE overwrites a row that conflicts on a unique constraint instead of
            // failing, so saving the same property again updates it.
            return Execute(SAVE_PROPERTY, new SQLiteQueryParameter("Name", property.Name), new SQLiteQueryParameter("Value", property.Value)) > 0;
        }

        public override ApplicationProperty GetById(object id)
        {
            if (!ApplicationPropertiesTableExists)
                return null;

            using (var connection = new Connector(DataFile))
            {
                return connection.SelectEntity<ApplicationProperty>(SELECT_PROPERTY, SQLiteQueryParameter.Single("Name", id));
            }
        }

        #endregion

        /// <summary>
        /// Backup database to file
        /// </summary>
        /// <param name="path"></param>
        public void Backup(string path)
        {
            using (var source = new SQLiteConnection(String.Format("Data Source={0}; Version=3;", DataFile)))
            using (var target = new SQLiteConnection(String.Format("Data Source={0}; Version=3;", path)))
            {
                source.Open();
                target.Open();

                // A page count of -1 copies every page in one step from the source's main schema
                // into the target's main schema.
                source.BackupDatabase(target, "main", "main", -1, null, 0);

                source.Close();
                target.Close();
            }

            using (var connection = new SQLiteConnection(String.Format("Data Source={0}; Version=3;", path)))
            {
                connection.Open();

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "pragma schema_version";
                    cmd.ExecuteNonQuery();
                }

                connection.Close();
            }
        }
    }
}
