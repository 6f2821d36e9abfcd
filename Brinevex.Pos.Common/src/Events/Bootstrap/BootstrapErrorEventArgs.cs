using System;

namespace Brinevex.Pos.Common.Events.Bootstrap
{
    /// <summary>
    /// Posted when an error occurs during bootstrap.
    /// </summary>
    public class BootstrapErrorEventArgs : EventArgs
    {
        public BootstrapErrorEventArgs()
        {

        }

        /// <summary>
        /// The exception is stored as given and may be null.
        /// </summary>
        public BootstrapErrorEventArgs(Exception exception) : this()
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
