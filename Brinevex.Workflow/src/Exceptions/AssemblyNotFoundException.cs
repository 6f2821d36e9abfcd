using System;
using System.IO;

namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Assembly not found exception.
    /// </summary>
    public class AssemblyNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyNotFoundException"/> class.
        /// </summary>
        public AssemblyNotFoundException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyNotFoundException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AssemblyNotFoundException(string message)
            : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyNotFoundException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="fileName">Assembly name.</param>
        public AssemblyNotFoundException(string message, string fileName)
            : base(message, fileName) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyNotFoundException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception.</param>
        public AssemblyNotFoundException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
