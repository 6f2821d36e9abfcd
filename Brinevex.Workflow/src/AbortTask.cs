namespace Brinevex.Workflow
{
    /// <summary>
    /// Task used to abort running workflow. Should be used when wanted to stop whole transaction on external occation.
    /// </summary>
    public class AbortTask : Task
    {
        private const string IS_WORKFLOW_CANCELLED_VARIABLE_NAME = "IsWorkflowCanceled";
        /// <summary>
        /// Executes current task.
        /// </summary>
        public override void Execute()
        {
            var c = this.Context;
            // A missing variable aborts with true; an explicit false value is passed through
            // unchanged.
            c.Abort(this.GetVariable<bool?>(IS_WORKFLOW_CANCELLED_VARIABLE_NAME) ?? true);
        }
    }
}
