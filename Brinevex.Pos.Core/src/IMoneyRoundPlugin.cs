using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Rounds an amount of money to what can be paid.
    /// </summary>
    public interface IMoneyRoundPlugin : IPlugin
    {
        decimal ToRoundPrice(decimal value);
    }
}
