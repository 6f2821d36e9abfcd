/*
 * Untyped view of a subscription that exposes only its stored delegate.
 */
using System;

namespace Brinevex.Modularity.Infrastructure.Events
{
    public interface IEventSubscription
    {
        Delegate Target { get; }
    }
}
