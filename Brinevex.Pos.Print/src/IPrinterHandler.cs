/*
 * Plugin contract exposing the PosPrinterType a handler serves, implemented by
 * TemplatePrinterHandlerBase.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print
{
    public interface IPrinterHandler : IPlugin
    {
        PosPrinterType PrinterType { get; }
    }
}
