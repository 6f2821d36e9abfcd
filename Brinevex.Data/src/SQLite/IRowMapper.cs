using System.Data.SQLite;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// Builds one object from the current row.
    /// </summary>
    public interface IRowMapper<T>
    {
        T Map(SQLiteDataReader record);
    }
}
