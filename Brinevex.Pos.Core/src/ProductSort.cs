/*
 * Product sort orders; Name is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum ProductSort
    {
        Name = 0,
        Code
    }
}
