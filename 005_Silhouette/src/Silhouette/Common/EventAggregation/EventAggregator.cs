namespace Silhouette.Common.EventAggregation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Publishes events to the listeners subscribed to their type. A synchronous publish calls the listeners
    /// on the publishing thread; an asynchronous one hands each call to the dispatcher.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly IDispatcher dispatcher;
        private readonly object sync = new object();

        /// <summary>The listeners, each with the event types it was subscribed to.</summary>
        private readonly List<KeyValuePair<IListener, Type>> subscriptions = new List<KeyValuePair<IListener, Type>>();

        public EventAggregator(IDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void Publish<TEvent>(TEvent message) where TEvent : Event
        {
            this.Publish(message, false);
        }

        /// <summary>
        /// Only listeners subscribed to exactly TEvent are called; one subscribed to a base event
        /// type is not.
        /// </summary>
        public void Publish<TEvent>(TEvent message, bool asynchronously) where TEvent : Event
        {
            List<IListener<TEvent>> listeners;
            lock (this.sync)
            {
                // Listeners are copied under the lock and called outside it. A handler may
                // therefore subscribe or unsubscribe without deadlock and without changing the
                // list being walked.
                listeners = this.subscriptions
                    .Where(s => s.Value == typeof(TEvent))
                    .Select(s => s.Key)
                    .OfType<IListener<TEvent>>()
                    .ToList();
            }

            // A handler that throws during a synchronous publish stops the remaining listeners
            // from being called.
            foreach (var listener in listeners)
            {
                var target = listener;
                if (asynchronously)
                {
                    // The listeners are the ones found at publish time, so a listener removed
                    // before the dispatcher runs is still called.
                    this.dispatcher.BeginInvoke(() => target.Handle(message));
                }
                else
                {
                    target.Handle(message);
                }
            }
        }

        public void Publish<TEvent>() where TEvent : Event, new()
        {
            this.Publish(new TEvent());
        }

        public void Publish<TEvent>(bool asynchronously) where TEvent : Event, new()
        {
            this.Publish(new TEvent(), asynchronously);
        }

        public void Subscribe(IListener listener)
        {
            foreach (var eventType in ListenedEventTypes(listener))
            {
                this.Add(listener, eventType);
            }
        }

        public void Subscribe<TEvent>(IListener<TEvent> listener) where TEvent : Event
        {
            this.Add(listener, typeof(TEvent));
        }

        public void Unsubscribe(IListener listener)
        {
            lock (this.sync)
            {
                // This removes the listener from every event type. Matching is by reference, not
                // by Equals.
                this.subscriptions.RemoveAll(s => ReferenceEquals(s.Key, listener));
            }
        }

        public void Unsubscribe<TEvent>(IListener<TEvent> listener) where TEvent : Event
        {
            lock (this.sync)
            {
                this.subscriptions.RemoveAll(s => ReferenceEquals(s.Key, listener) && s.Value == typeof(TEvent));
            }
        }

        private void Add(IListener listener, Type eventType)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            lock (this.sync)
            {
                // Subscribing the same listener to the same type twice keeps one entry, so it is
                // called once per publish.
                if (!this.subscriptions.Any(s => ReferenceEquals(s.Key, listener) && s.Value == eventType))
                {
                    this.subscriptions.Add(new KeyValuePair<IListener, Type>(listener, eventType));
                }
            }
        }

        private static IEnumerable<Type> ListenedEventTypes(IListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            // This yields one event type per IListener<T> the listener's class implements. A
            // listener with none subscribes to nothing.
            return listener.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IListener<>))
                .Select(i => i.GetGenericArguments()[0]);
        }
    }
}
