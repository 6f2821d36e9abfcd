/*
 * Plugin exposing one untyped Data object, which callers must cast themselves.
 */
using Brinevex.Modularity;

namespace Brinevex.Pos.Core
{
    public interface IMediaProvider : IPlugin
    {
        object Data { get; }
    }
}
