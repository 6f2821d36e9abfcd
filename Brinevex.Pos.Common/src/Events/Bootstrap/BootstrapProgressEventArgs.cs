using System;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Events.Bootstrap
{
    /// <summary>
    /// Represents event arguments used for bootstrap progress event.
    /// </summary>
    public class BootstrapProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="BootstrapProgressEventArgs"/> with default values.
        /// </summary>
        public BootstrapProgressEventArgs()
        {

        }

        /// <summary>
        /// Creates a new instance of <see cref="BootstrapProgressEventArgs"/> with specified message to display.
        /// </summary>
        /// <param name="message">Message to display.</param>
        public BootstrapProgressEventArgs(string message) : this()
        {
            // Only the message is set here. ProgressValue and ProgressMaximum stay at zero and
            // Workflow stays null until a caller assigns them, so a handler computing a fraction
            // from ProgressValue over ProgressMaximum can get a zero maximum.
            Message = message;
        }

        /// <summary>
        /// Gets or sets message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets value that represents current progress step.
        /// </summary>
        public int ProgressValue { get; set; }

        /// <summary>
        /// Gets or sets value that represents maximum progress value.
        /// </summary>
        public int ProgressMaximum { get; set; }

        /// <summary>
        /// Gets or sets current workflow used for initialization. 
        /// </summary>
        public WorkflowContext Workflow { get; set; }
    }
}
