/*
 * Holds the Update list sent with a PluginsUpdateEvent.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Realm.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Common.Events
{
    public class PluginsUpdatePayload
    {
        /// <summary>
        /// Not initialized here, so it is null until a publisher assigns it.
        /// </summary>
        public List<Update> Updates { get; set; }
    }
}
