using Brinevex.Modularity;

namespace Brinevex.Pos.FiscalPrinter
{
    /// <summary>
    /// A plugin on the fiscal printer errors page that resolves its issue when the page's resolve
    /// button is pressed.
    /// </summary>
    public interface IErrorResolverPlugin : IPlugin
    {
        void Resolve();
    }
}
