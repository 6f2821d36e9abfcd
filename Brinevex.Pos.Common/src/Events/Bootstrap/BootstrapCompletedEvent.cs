/*
 * Defines the bootstrap-completed event and its payload, which reports whether bootstrap was
 * canceled and any exception it carried.
 */
using Brinevex.Modularity.Infrastructure.Events;
using System;

namespace Brinevex.Pos.Common.Events.Bootstrap
{
    /// <summary>
    /// Posted when bootstrap is completed;
    /// </summary>
    public class BootstrapCompletedEvent : CompositeEvent<BootstrapEventPayload>
    {
    }

    public class BootstrapEventPayload
    {
        public bool IsCanceled { get; set; }

        public Exception InnerException { get; set; }
    }
}
