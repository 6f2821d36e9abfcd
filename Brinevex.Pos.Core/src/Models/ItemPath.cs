namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// An item's Id with its full path, e.g. "Drinks / Hot / Tea" for a product group.
    /// </summary>
    public class ItemPath
    {
        public object Id { get; set; }

        public string Path { get; set; }
    }
}
