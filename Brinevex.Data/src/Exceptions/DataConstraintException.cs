using System;

namespace Brinevex.Data.Exceptions
{
    /// <summary>
    /// A statement broke a key, unique or check constraint of the database.
    /// </summary>
    public class DataConstraintException : Exception
    {
        public DataConstraintException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
