namespace Brinevex.Workflow
{
    /// <summary>
    /// Workflow action.
    /// </summary>
    public enum WorkflowAction
    {
        /// <summary>
        /// No action.
        /// </summary>
        None,
        /// <summary>
        /// Create action.
        /// </summary>
        Create,
        /// <summary>
        /// Update action.
        /// </summary>
        Update,
        /// <summary>
        /// Delete action.
        /// </summary>
        Delete,
        /// <summary>
        /// Moving forward through a sequence.
        /// </summary>
        Forward,
        /// <summary>
        /// Moving back through a sequence.
        /// </summary>
        Reverse
    }
}
