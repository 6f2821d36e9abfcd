namespace Brinevex.Pos.Management.Customers
{
    /// <summary>
    /// The customer import view, resolved from the container and shown in the management
    /// screen's dialog.
    /// </summary>
    public interface IImportCustomers
    {
    }
}
