namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Create is the default value, so an unset EditMode means creating. New and Add are other
    /// names of Create, Updated, Update and Change of Edit and Deleted of Delete. Copy makes a new
    /// one from an existing one.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit,
        Delete,
        Copy,
        New = Create,
        Add = Create,
        Updated = Edit,
        Update = Edit,
        Change = Edit,
        Deleted = Delete
    }
}
