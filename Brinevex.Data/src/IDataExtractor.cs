using System.Collections.Generic;
using System.Data;

namespace Brinevex.Data
{
    /// <summary>
    /// Reads the whole result itself, so that several rows may make one object.
    /// </summary>
    public interface IDataExtractor<T>
    {
        IEnumerable<T> Extract(IDataReader reader);
    }
}
