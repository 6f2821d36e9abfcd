using System.Data;

namespace Brinevex.Data
{
    /// <summary>
    /// Builds one object from the current row.
    /// </summary>
    public interface IRowMapper<T>
    {
        T Map(IDataRecord record);
    }
}
