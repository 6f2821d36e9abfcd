namespace Brinevex.Workflow
{
    /// <summary>
    /// Workflow exception handler.
    /// </summary>
    public delegate void WorkflowErrorEventHandler(WorkflowContext sender, WorkflowExceptionEventArgs e);
}
