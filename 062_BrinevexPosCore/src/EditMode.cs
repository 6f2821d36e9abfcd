namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Create is the default value, so an unset EditMode means creating. New and Add are other
    /// names of Create, Updated of Edit and Deleted of Delete.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit,
        Delete,
        New = Create,
        Add = Create,
        Updated = Edit,
        Deleted = Delete
    }
}
