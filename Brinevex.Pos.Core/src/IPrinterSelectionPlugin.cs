/*
 * Visual plugin exposing printer selection configurations. Validate returns a bool and hands back
 * a message through an out parameter, and Save returns a bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IPrinterSelectionPlugin : IVisualPlugin
    {
        IEnumerable<PosPrinterSelectionConfiguration> Configurations { get; }

        bool Validate(out string message);

        bool Save();
    }
}
