using System;

namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Transition not found exception.
    /// </summary>
    public class TransitionNotFoundException : WorkflowException
    {
        private string _name;
        /// <summary>
        /// Initializes a new instance of the <see cref="TransitionNotFoundException"/> class.
        /// </summary>
        public TransitionNotFoundException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransitionNotFoundException"/> class.
        /// </summary>
        /// <param name="transitionName">Missing transition name.</param>
        public TransitionNotFoundException(string transitionName)
        {
            _name = transitionName;
        }

        /// <summary>
        /// Gets exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // The quotes stay even without a name, so null or empty gives "Transition \"\" not
                // found." Trim changes nothing here because the text ends with a period.
                return string.Format("Transition \"{0}\" not found.", string.IsNullOrEmpty(_name) ? string.Empty : _name).Trim();
            }
        }

        /// <summary>
        /// Gets the parameter the exception was thrown for.
        /// </summary>
        public override string ParamName
        {
            get
            {
                // Always the fixed name, whatever transition name was given.
                return "Transition";
            }
        }
    }
}
