namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// The product import view, resolved from the container and shown in the management screen's
    /// dialog.
    /// </summary>
    public interface IImportProducts
    {
    }
}
