namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Workflow not found exception.
    /// </summary>
    public class WorkflowNotFoundException : WorkflowException
    {
        private string workflowName;

        /// <summary>
		/// Initializes a new instance of the <see cref="WorkflowNotFoundException"/> class.
		/// </summary>
        /// <param name="workflowName">Missing workflow name.</param>
        public WorkflowNotFoundException(string workflowName)
        {
            this.workflowName = workflowName;
        }

        /// <summary>
        /// Gets exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // A null name is formatted as empty, giving "Workflow \"\" cannot be null."
                return string.Format("Workflow \"{0}\" cannot be null.", workflowName);
            }
        }

        /// <summary>
        /// Gets the parameter the exception was thrown for.
        /// </summary>
        public override string ParamName
        {
            get
            {
                // Always the fixed name "Context", whatever workflow name was given.
                return "Context";
            }
        }
    }
}
