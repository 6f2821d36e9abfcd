using System;

namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Variable not found exception.
    /// </summary>
    public class VariableNotFoundException : WorkflowException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableNotFoundException"/> class.
        /// </summary>
        /// <param name="variableName">Missing variable name.</param>
        public VariableNotFoundException(string variableName)
        {
            VariableName = variableName;
        }

        /// <summary>
        /// Gets or sets the missing variable name.
        /// </summary>
        /// <value>The name of the variable.</value>
        public string VariableName { get; set; }

        /// <summary>
        /// When overridden in a derived class, gets the parameter name.
        /// </summary>
        /// <value>Missing parameter name.</value>
        public override string ParamName
        {
            get
            {
                // Returns the variable name itself rather than a fixed label, so it is null when
                // null was passed.
                return VariableName;
            }
        }

        /// <summary>
        /// Exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // The name goes on its own line after a newline. A null name leaves the message
                // ending in that newline.
                return string.Format("Required variable not found.\n{0}", VariableName);
            }

        }
    }
}
