namespace Brinevex.Pos.Common
{
    /// <summary>
    /// A step add-on run after an order has been selected.
    /// </summary>
    public interface IPostOrderSelectionWorkflowExtension : IWorkflowTaskExtension
    {
    }
}
