/*
 * Plugin contract that exposes a name and a security key string.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IPosPlugin : IPlugin
    {
        string Name { get; }

        string SecurityKey { get; }
    }
}
