/*
 * Discount kinds; Percent is zero and so the default value.
 */
namespace Brinevex.Pos.Core
{
    public enum DiscountType
    {
        Percent,
        Fixed
    }
}
