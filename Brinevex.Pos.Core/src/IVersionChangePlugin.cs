/*
 * Plugin that reports version validation only through its Validated event.
 */
using Brinevex.Modularity;
using System;

namespace Brinevex.Pos.Core
{
    public interface IVersionChangePlugin : IPlugin
    {
        event EventHandler<VersionValidatedEventArgs> Validated;
    }
}
