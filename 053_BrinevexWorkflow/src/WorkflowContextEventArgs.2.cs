namespace Brinevex.Workflow
{
    /// <summary>
    /// Workflow context event handler.
    /// </summary>
    public delegate void WorkflowContextEventHandler(WorkflowContext sender, WorkflowContextEventArgs e);
}
