using System;
using Brinevex.Common;
using Brinevex.Common.Helpers;

namespace Brinevex.Workflow
{
    public class WorkflowContextEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>The task.</value>
        public Task CurrentTask { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Handlers can set this to request cancellation of the current step.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Workflow context event handler.
    /// </summary>
    public delegate void WorkflowContextEventHandler(WorkflowContext sender, WorkflowContextEventArgs e);
}
