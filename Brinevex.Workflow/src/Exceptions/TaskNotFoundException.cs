using System;

namespace Brinevex.Workflow.Exceptions
{
    /// <summary>
    /// Task not found exception.
    /// </summary>
    public class TaskNotFoundException : WorkflowException
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; Message handles that case.
        /// </summary>
        private string _id;
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskNotFoundException"/> class.
        /// </summary>
        public TaskNotFoundException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskNotFoundException"/> class.
        /// </summary>
        /// <param name="taskId">Task identifier.</param>
        public TaskNotFoundException(string taskId)
        {
            _id = taskId;
        }

        /// <summary>
        /// Overriden exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Trim drops the trailing space left when no ID is set, so a null or empty ID
                // gives "Task not found." and "7" gives "Task not found. ID: 7".
                return string.Format("Task not found. {0}", string.IsNullOrEmpty(_id) ? string.Empty : "ID: " + _id).Trim();
            }
        }

        /// <summary>
        /// Gets the parameter the exception was thrown for.
        /// </summary>
        public override string ParamName
        {
            get
            {
                // Always the fixed name, whatever ID was given.
                return "Task";
            }
        }
    }
}
