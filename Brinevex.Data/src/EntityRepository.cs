using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Data
{
    /// <summary>
    /// Repository of one kind of entity stored in the table of the entity's class name; columns
    /// and properties go by name, and the key column is Id.
    /// </summary>
    public abstract class EntityRepository<T> : Repository
    {
        private static readonly string Table = "[" + typeof(T).Name + "]";

        protected virtual string SelectQueryString => "SELECT * FROM " + Table;

        /// <summary>
        /// Inserts the entity's plain properties; returns the new Id when the entity has one.
        /// </summary>
        protected virtual string InsertQueryString
        {
            get
            {
                var columns = DataMapper.Columns(typeof(T));

                return $"INSERT INTO {Table} ({string.Join(", ", columns.Select(c => "[" + c.Name + "]"))})"
                    + (DataMapper.Id(typeof(T)) != null ? " OUTPUT INSERTED.[Id]" : "")
                    + $" VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})";
            }
        }

        public virtual IEnumerable<T> All()
        {
            return GetEntities(SelectQueryString);
        }

        public virtual T GetById(object id)
        {
            return GetEntity(SelectQueryString + " WHERE Id=@Id", QueryParameter.Single("Id", id));
        }

        /// <summary>
        /// Stores the entity and sets its Id to the new one; true when a row was stored.
        /// </summary>
        public virtual bool Insert(T entity)
        {
            var parameters = DataMapper.Columns(typeof(T)).Select(c => new QueryParameter(c.Name, c.GetValue(entity))).ToArray();
            var id = DataMapper.Id(typeof(T));

            if (id == null)
            {
                return Execute(InsertQueryString, parameters) > 0;
            }

            var newId = Get<int>(InsertQueryString, parameters);
            id.SetValue(entity, DataMapper.Convert(newId, id.PropertyType));

            return newId > 0;
        }

        public virtual void Delete(object id)
        {
            Execute($"DELETE FROM {Table} WHERE Id=@Id", QueryParameter.Single("Id", id));
        }

        protected IEnumerable<T> GetEntities(string sql, params QueryParameter[] parameters)
        {
            return GetEntities<T>(sql, parameters);
        }

        protected T GetEntity(string sql, params QueryParameter[] parameters)
        {
            return GetEntity<T>(sql, parameters);
        }
    }
}
