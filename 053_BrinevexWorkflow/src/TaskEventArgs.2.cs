namespace Brinevex.Workflow
{
    /// <summary>
    /// Task event handler.
    /// </summary>
    public delegate void TaskEventHandler(object sender, TaskEventArgs e);
}
