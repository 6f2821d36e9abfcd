using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Result of a version change check; Error tells why it failed.
    /// </summary>
    public class VersionValidatedEventArgs : EventArgs
    {
        public VersionValidatedEventArgs(bool isValid, string error = null)
        {
            IsValid = isValid;
            Error = error;
        }

        public bool IsValid { get; }

        public string Error { get; }
    }
}
