/*
 * Reads, inserts and updates Country rows made of Id, Name and Code. All and GetById open their
 * own Connector on DataFile and dispose of it after selecting. Exists, GetIdByCode, Insert and
 * Update go through the base Get and Execute helpers.
 */
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Data.SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Manages data access for Countries
    /// </summary>
    public class CountryRepository : DataRepository<Country>
    {
        #region SQL Queries
        private static readonly string SELECT_ALL_COUNTRIES = "SELECT Id, Name, Code FROM Country ORDER BY Name";
        private static readonly string SELECT_BY_ID = "SELECT Id, Name, Code FROM Country WHERE Id=:Id";
        private static readonly string INSERT_COUNTRY = "INSERT INTO Country (Name, Code) VALUES (:Name, :Code)";
        private static readonly string UPDATE_COUNTRY = "UPDATE Country SET Name=:Name, Code=:Code Where Id=:Id";
        /// <summary>
        /// EXISTS yields 1 when a row with that Id is present and 0 otherwise, and Exists compares
        /// the result against 1.
        /// </summary>
        private static readonly string COUNTRY_EXISTS = "SELECT EXISTS(SELECT rowid FROM Country WHERE Id=:id)";
        private static readonly string SELECT_ID_BY_CODE = "SELECT Id FROM Country WHERE Code=:Code";
        #endregion

        #region Repository Members

        public override IEnumerable<Country> All()
        {
            using (var connection = new Connector(DataFile))
            {
                // Null is passed because the query has no parameters.
                return connection.Select<Country>(SELECT_ALL_COUNTRIES, null);
            }
        }
        public override Country GetById(object id)
        {
            using (var connection = new Connector(DataFile))
            {
                return connection.SelectEntity<Country>(SELECT_BY_ID, SQLiteQueryParameter.Single("Id", id));
            }
        }

        public bool Exists(object id)
        {
            return Get<long>(COUNTRY_EXISTS, SQLiteQueryParameter.Single("Id", id)) == 1;
        }

        public long GetIdByCode(string code)
        {
            return Get<long>(SELECT_ID_BY_CODE, SQLiteQueryParameter.Single("Code", code));
        }

        public override bool Insert(Country entity)
        {
            // Execute reports the new row's id through the out parameter. entity.Id is set only
            // when at least one row was inserted, so on failure the entity keeps its previous Id.
            long id = 0;

            var result = Execute(INSERT_COUNTRY, new SQLiteQueryParameter("Name", entity.Name),
                                                 new SQLiteQueryParameter("Code", entity.Code), out id);

            if (result > 0)
            {
                entity.Id = id;
            }

            return result > 0;
        }

        public void Update(Country country)
        {
            // Rows are matched on Id, so when no row has that Id nothing changes, and no result
            // tells the caller.
            Execute(UPDATE_COUNTRY, new SQLiteQueryParameter("Id", country.Id),
                        new SQLiteQueryParameter("Name", country.Name),
                        new SQLiteQueryParameter("Code", country.Code));
        }
        #endregion
    }
}
