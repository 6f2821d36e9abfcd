namespace Brinevex.Pos.Management.Core
{
    /// <summary>
    /// A management tab that may keep the management screen open, for example while it holds
    /// unsaved changes.
    /// </summary>
    public interface IValidatedManagementPlugin : IManagementPlugin
    {
        bool CanClose();
    }
}
