using System;

namespace Brinevex.Pos.Core.Exceptions
{
    /// <summary>
    /// Exception when entity cannot be saved due to unique index or foreign key constraint.
    /// </summary>
    public class DataViolationException : Exception
    {
        /// <summary>
        /// The parameterless form leaves the default base message.
        /// </summary>
        public DataViolationException()
        {

        }

        public DataViolationException(string message) : base(message)
        {

        }
    }
}
