namespace Brinevex.Workflow
{
    /// <summary>
    /// Carries the task an event is raised for; the task may be replaced by handlers.
    /// </summary>
    public class TaskEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskEventArgs"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        public TaskEventArgs(Task task)
        {
            this.Task = task;
        }
        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>The task.</value>
        public Task Task { get; set; }
    }

    /// <summary>
    /// Task event handler.
    /// </summary>
    public delegate void TaskEventHandler(object sender, TaskEventArgs e);
}
