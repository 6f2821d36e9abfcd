/*
 * Defines a visual plugin that holds a cash register and can save it.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface ICashRegisterPlugin : IVisualPlugin
    {
        CashRegister CashRegister { get; set; }

        bool Save();
    }
}
