// Stand-in for the Prism event aggregator (Microsoft.Practices.Prism.Events), which no package
// registry serves in the form this module uses: one event object per event type, delivering each
// published payload to its subscribers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// Base of every event the aggregator hands out.
    /// </summary>
    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event carrying a payload of type <typeparamref name="TPayload" />.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Delivers the payload to every subscriber, in the order they subscribed.
        /// </summary>
        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> subscriber in _subscribers.ToArray())
            {
                subscriber(payload);
            }
        }

        public void Subscribe(Action<TPayload> action)
        {
            _subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            _subscribers.Remove(action);
        }
    }

    /// <summary>
    /// Hands out the single instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>
    /// Keeps one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            EventBase existing;
            if (!_events.TryGetValue(typeof(TEvent), out existing))
            {
                existing = new TEvent();
                _events.Add(typeof(TEvent), existing);
            }
            return (TEvent)existing;
        }
    }
}
