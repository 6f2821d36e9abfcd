namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Create is the default value, so an unset EditMode means creating. New and Add are other
    /// names of Create.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit,
        Delete,
        New = Create,
        Add = Create
    }
}
