/*
 * Reads and writes countries. It lists them ordered by name, looks them up by Id or by Code,
 * checks whether an Id exists, and updates all three fields by Id. Insert reads back the Id the
 * database generated and copies it onto the entity.
 */
namespace Brinevex.Networking.Data
{
    using Brinevex.Data;
    using Brinevex.Pos.Core.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CountryRepository : EntityRepository<Country>
    {
        private static readonly string SELECT_ALL_COUNTRIES = "SELECT Id, Name, Code FROM Country ORDER BY Name";
        private static readonly string SELECT_BY_ID = "SELECT Id, Name, Code FROM Country WHERE Id=@Id";
        private static readonly string INSERT_COUNTRY = "INSERT INTO Country (Name, Code) OUTPUT INSERTED.[Id] VALUES (@Name, @Code)";
        private static readonly string UPDATE_COUNTRY = "UPDATE Country SET Name=@Name, Code=@Code Where Id=@Id";
        /// <summary>
        /// EXISTS is wrapped in CASE and cast to BIT so that the query returns a single value that
        /// Exists reads as a bool.
        /// </summary>
        private static readonly string COUNTRY_EXISTS = "SELECT CAST(CASE WHEN EXISTS (SELECT Id FROM Country WHERE Id=@id) THEN 1 ELSE 0 END AS BIT)";
        private static readonly string SELECT_ID_BY_CODE = "SELECT Id FROM Country WHERE Code=@Code";

        public override IEnumerable<Country> All()
        {
            return GetEntities<Country>(SELECT_ALL_COUNTRIES);
        }

        public override Country GetById(object id)
        {
            return GetEntity<Country>(SELECT_BY_ID, QueryParameter.Single("Id", id));
        }

        public bool Exists(object id)
        {
            return Get<bool>(COUNTRY_EXISTS, QueryParameter.Single("Id", id));
        }

        /// <summary>
        /// Code is the lookup key, and the first value the query returns becomes the Id.
        /// </summary>
        public int GetIdByCode(string code)
        {
            return Get<int>(SELECT_ID_BY_CODE, QueryParameter.Single("Code", code));
        }

        public override bool Insert(Country entity)
        {
            // OUTPUT INSERTED.[Id] makes the insert return the generated Id, so writing the row
            // and reading its key happen in one statement.
            int id = Get<int>(INSERT_COUNTRY, new QueryParameter("Name", entity.Name),
                new QueryParameter("Code", entity.Code));

            // The entity keeps its old Id unless a positive Id came back, and the method's result
            // reports that same test.
            if (id > 0)
            {
                entity.Id = id;
            }

            return id > 0;
        }

        public void Update(Country country)
        {
            Execute(UPDATE_COUNTRY,
               new QueryParameter("Id", country.Id),
               new QueryParameter("Name", country.Name),
               new QueryParameter("Code", country.Code));
        }
    }
}
