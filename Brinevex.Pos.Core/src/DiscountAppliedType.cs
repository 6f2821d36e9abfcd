/*
 * Combinable discount-source bits; Manual | Promotion gives 3, and None is 0.
 */
using System;

namespace Brinevex.Pos.Core
{
    [Flags]
    public enum DiscountAppliedType
    {
        None = 0,
        Manual = 1,
        Promotion = 2,
        CustomerDiscount = 4
    }
}
