/*
 * Holds one subscriber action as a plain delegate for the shared subscription list, and hands it
 * back typed for equality checks and invocation.
 */
using System;

namespace Brinevex.Modularity.Infrastructure.Events
{
    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly Delegate _target;

        public EventSubscription(Action<TPayload> action)
        {
            _target = action;
        }

        public Delegate Target
        {
            get { return _target; }
        }

        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)Target; }
        }
    }
}
