using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Core.Exceptions
{
    /// <summary>
    /// Generic exception when there are issues with document (invalid structure, fiscalization...)
    /// </summary>
    public class DocumentException : Exception
    {
        public DocumentException(string message)
            : base(message)
        {
        }

        public DocumentException(string message, Document document)
            : this(message)
        {
            this.Document = document;
        }

        /// <summary>
        /// Set only through the two-argument constructor, so it is null when created with a message
        /// alone.
        /// </summary>
        public Document Document { get; }
    }
}
