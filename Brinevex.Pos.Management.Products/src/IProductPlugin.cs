namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// Contract for a visual plugin that edits one product and saves it on request: the product
    /// editor's plugin (Brinevex.Pos.Core.IProductPlugin), which the editor lists.
    /// </summary>
    public interface IProductPlugin : Pos.Core.IProductPlugin
    {
    }
}
