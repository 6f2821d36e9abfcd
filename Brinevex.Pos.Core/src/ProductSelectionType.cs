/*
 * Products is zero and the default; GroupProducts is another name of ProductGroups.
 */
namespace Brinevex.Pos.Core
{
    public enum ProductSelectionType
    {
        Products,
        ProductGroups,
        All,
        GroupProducts = ProductGroups
    }
}
