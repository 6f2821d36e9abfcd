/*
 * Plugin exposing a sequence of SecurityKey models through a read-only property.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface ISecurityKeyProvider : IPlugin
    {
        IEnumerable<SecurityKey> Keys { get; }
    }
}
