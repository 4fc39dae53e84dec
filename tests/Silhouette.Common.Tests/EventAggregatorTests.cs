using System;
using System.Collections.Generic;
using Silhouette.Common.EventAggregation;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class EventAggregatorTests
    {
        private class Started : Event { }

        private class Stopped : Event { }

        private class Listener : IListener<Started>, IListener<Stopped>
        {
            public readonly List<string> Received = new List<string>();

            public void Handle(Started receivedEvent) { Received.Add("started"); }

            public void Handle(Stopped receivedEvent) { Received.Add("stopped"); }
        }

        /// <summary>
        /// Calls passed to BeginInvoke wait in the queue until the test runs them, while Invoke
        /// runs at once, so the test decides when an asynchronous publish is delivered.
        /// </summary>
        private class QueueDispatcher : IDispatcher
        {
            public readonly Queue<Action> Queued = new Queue<Action>();

            public bool InvokeRequired => true;

            public void BeginInvoke(Action action) { Queued.Enqueue(action); }

            public void Invoke(Action action) { action(); }
        }

        [Fact]
        public void Subscribe_listens_to_every_event_type_the_listener_handles_until_unsubscribed()
        {
            var aggregator = new EventAggregator(new QueueDispatcher());
            var listener = new Listener();

            // Subscribe with no type argument registers the listener for every IListener it
            // implements, here Started and Stopped.
            aggregator.Subscribe(listener);
            aggregator.Publish<Started>();
            aggregator.Publish(new Stopped());
            // This removes only the Started subscription, so the next Stopped is still delivered
            // and the Started is not.
            aggregator.Unsubscribe<Started>(listener);
            aggregator.Publish<Started>();
            aggregator.Publish<Stopped>();
            aggregator.Unsubscribe(listener);
            aggregator.Publish<Stopped>();

            // The second Started is missing because of the typed unsubscribe, and the last Stopped
            // is missing because of the full one.
            Assert.Equal(new[] { "started", "stopped", "stopped" }, listener.Received);
        }

        [Fact]
        public void An_asynchronous_publish_hands_the_call_to_the_dispatcher()
        {
            var dispatcher = new QueueDispatcher();
            var aggregator = new EventAggregator(dispatcher);
            var listener = new Listener();
            aggregator.Subscribe<Started>(listener);

            aggregator.Publish<Started>(true);
            // With true the handler has not run yet; it runs only when the queued action is
            // called.
            Assert.Empty(listener.Received);

            dispatcher.Queued.Dequeue()();
            Assert.Equal(new[] { "started" }, listener.Received);
        }
    }
}
