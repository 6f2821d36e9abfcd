using System.Collections.Generic;

namespace Brinevex.Modularity.Infrastructure.Events
{
    /// <summary>
    /// Holds an event's subscriptions; the list is also the lock that guards them.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        protected ICollection<IEventSubscription> Subscriptions
        {
            get { return _subscriptions; }
        }

        protected virtual void InternalSubscribe(IEventSubscription eventSubscription)
        {
            lock (Subscriptions)
            {
                Subscriptions.Add(eventSubscription);
            }
        }
    }
}
