using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// Repository of one kind of entity stored in the table of the entity's class name; columns
    /// and properties go by name, and the key column is Id.
    /// </summary>
    public abstract class DataRepository<T> : Repository
    {
        private static readonly string Table = "[" + typeof(T).Name + "]";

        public virtual IEnumerable<T> All()
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<T>("SELECT * FROM " + Table);
            }
        }

        public virtual T GetById(object id)
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.SelectEntity<T>($"SELECT * FROM {Table} WHERE Id=:Id", SQLiteQueryParameter.Single("Id", id));
            }
        }

        /// <summary>
        /// Stores the entity's plain properties and sets its Id, when it has one, to the new row
        /// id; true when a row was stored.
        /// </summary>
        public virtual bool Insert(T entity)
        {
            var columns = DataMapper.Columns(typeof(T));
            var sql = $"INSERT INTO {Table} ({string.Join(", ", columns.Select(c => "[" + c.Name + "]"))}) VALUES ({string.Join(", ", columns.Select(c => ":" + c.Name))})";
            var result = Execute(sql, columns.Select(c => new SQLiteQueryParameter(c.Name, c.GetValue(entity))), out long id);

            var idProperty = DataMapper.Id(typeof(T));
            idProperty?.SetValue(entity, DataMapper.Convert(id, idProperty.PropertyType));

            return result > 0;
        }

        public virtual void Delete(object id)
        {
            Execute($"DELETE FROM {Table} WHERE Id=:Id", SQLiteQueryParameter.Single("Id", id));
        }
    }
}
