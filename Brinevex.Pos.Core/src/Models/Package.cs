namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Packaging of a product; items that are sold by the unit use Default.
    /// </summary>
    public class Package
    {
        public static Package Default { get; } = new Package();
    }
}
