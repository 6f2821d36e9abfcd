/*
 * Product is 0, the default; ProductGroup is another name for Group.
 */
namespace Brinevex.Pos.Core
{
    public enum DiscountTarget
    {
        Product,
        Group,
        ProductGroup = Group
    }
}
