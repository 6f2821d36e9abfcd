/*
 * Document-level view used for tax, exposing one discount and a total.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface ITaxable
    {
        Discount Discount { get; }
        decimal Total { get; }
    }
}
