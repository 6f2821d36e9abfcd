using System;

namespace Brinevex.Realm.Client
{
    /// <summary>
    /// There is no licence file to load.
    /// </summary>
    public class MissingLicenseException : Exception
    {
        public MissingLicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The licence could not be read or its signature does not verify.
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
