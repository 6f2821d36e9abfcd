using System.Collections.Generic;
using System.Data;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// Reads the whole result with the help of objects the caller already has.
    /// </summary>
    public interface IDataExtractor<T, TArgs>
    {
        IEnumerable<T> Extract(IDataReader reader, TArgs args);
    }
}
