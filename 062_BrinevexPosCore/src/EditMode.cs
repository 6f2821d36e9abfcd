namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Create is the default value, so an unset EditMode means creating.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit,
        Delete
    }
}
