using System;

namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Workflow exception.
    /// </summary>
    public class WorkflowException : ArgumentException
    {
        /// <summary>
		/// Initializes a new instance of the <see cref="WorkflowException"/> class.
		/// </summary>
        public WorkflowException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowException"/> class.
        /// </summary>
        /// <param name="message">Custom exception message.</param>
        public WorkflowException(string message)
        : base(message) { }
    }
}
