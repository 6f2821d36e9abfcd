namespace Brinevex.Workflow
{
    /// <summary>
    /// Task type.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Start task.
        /// </summary>
        StartTask,
        /// <summary>
        /// External task.
        /// </summary>
        ExternalTask,
        /// <summary>
        /// Router task.
        /// </summary>
        RouterTask,
        /// <summary>
        /// Database task.
        /// </summary>
        DatabaseTask,
        /// <summary>
        /// Abort task.
        /// </summary>
        AbortTask,
        /// <summary>
        /// End task.
        /// </summary>
        EndTask
    }
}
