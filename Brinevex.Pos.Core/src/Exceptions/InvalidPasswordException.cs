using System;

namespace Brinevex.Pos.Core.Exceptions
{
    /// <summary>
    /// Exception when password is invalid (incorrect on when hashing/encryption fails).
    /// </summary>
    public class InvalidPasswordException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception, so the cause is not recorded.
        /// </summary>
        public InvalidPasswordException()
        {

        }
    }
}
