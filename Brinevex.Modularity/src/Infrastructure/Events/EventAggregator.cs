/*
 * Keeps one shared instance per event type. GetEvent creates the event on the first request for a
 * type and returns that same object on every later request.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.Modularity.Infrastructure.Events
{
    /// <summary>
    /// Hands out one instance of each event type, so publishers and subscribers meet on it.
    /// </summary>
    public class EventAggregator
    {
        private static readonly EventAggregator instance = new EventAggregator();

        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public static EventAggregator Instance
        {
            get { return instance; }
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            // Holding the lock across the lookup and the insert makes them one step, so two
            // threads asking at once cannot each create and store their own instance.
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existingEvent))
                {
                    existingEvent = new TEventType();
                    events[typeof(TEventType)] = existingEvent;
                }

                return (TEventType)existingEvent;
            }
        }
    }
}
