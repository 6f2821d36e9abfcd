/*
 * Visual plugin holding one settable printer selection configuration and naming its operation.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IPrinterSelectionProvider : IVisualPlugin
    {
        PosPrinterSelectionConfiguration Configuration { get; set; }

        string OperationName { get; }
    }
}
