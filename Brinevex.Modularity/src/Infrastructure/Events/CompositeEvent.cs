/*
 * Typed publish/subscribe event built on the base subscription list, where actions are wrapped in
 * subscriptions on subscribe, matched by delegate equality on unsubscribe and called in list order
 * on publish.
 */
using System;
using System.Linq;

namespace Brinevex.Modularity.Infrastructure.Events
{
    public class CompositeEvent<TPayload> : EventBase
    {
        public virtual void Subscribe(Action<TPayload> action)
        {
            base.InternalSubscribe(new EventSubscription<TPayload>(action));
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                // Only the first subscription holding an equal delegate is removed, so an action
                // subscribed twice needs two calls.
                var subscription = Subscriptions.Cast<EventSubscription<TPayload>>().FirstOrDefault(
                    evt => evt.Action == subscriber);
                if (subscription != null)
                {
                    Subscriptions.Remove(subscription);
                }
            }
        }

        public virtual void Publish(TPayload payload)
        {
            lock (Subscriptions)
            {
                // Handlers run while the lock is held, so each completes before another
                // unsubscribe or publish on this event proceeds.
                foreach (IEventSubscription subscription in Subscriptions)
                {
                    ((Action<TPayload>)subscription.Target).Invoke(payload);
                }
            }
        }
    }
}
