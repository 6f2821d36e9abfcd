/*
 * Plugin listing printers by name as a sequence of strings.
 */
using Brinevex.Modularity;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IPrinterProvider : IPlugin
    {
        IEnumerable<string> Printers { get; }
    }
}
