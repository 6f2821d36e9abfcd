/*
 * Pluggable contract with three read-only flags that allow or forbid discount kinds, and an Apply
 * step that works on a whole order.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IDiscountPlugin : IPluggable
    {
        bool IsFixedDiscountAllowed { get; }

        bool IsZeroPriceAllowed { get; }

        bool IsCartDiscountAllowed { get; }

        void Apply(Order order);
    }
}
