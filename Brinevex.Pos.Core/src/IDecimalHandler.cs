/*
 * A plugin contract that turns decimal numbers into prices or quantities and rounds them.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IDecimalHandler : IPlugin
    {
        decimal GetPrice(decimal number);
        decimal GetQuantity(decimal number);

        decimal Round(decimal number);
    }
}
