/*
 * Product search kinds; All is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum ProductSearchType
    {
        All = 0,
        Barcode,
        Code,
        Name
    }
}
