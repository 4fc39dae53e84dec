/*
 * Publishes events derived from Event to listeners and manages listener subscriptions. The
 * parameterless Publish overloads need event types with a public parameterless constructor. Two
 * overloads accept an asynchronously flag.
 */
namespace Silhouette.Common.EventAggregation
{
    public interface IEventAggregator
    {
        void Publish<TEvent>(TEvent message) where TEvent : Event;

        void Publish<TEvent>(TEvent message, bool asynchronously) where TEvent : Event;

        void Publish<TEvent>() where TEvent : Event, new();

        void Publish<TEvent>(bool asynchronously) where TEvent : Event, new();


        void Subscribe(IListener listener);

        void Subscribe<TEvent>(IListener<TEvent> listener) where TEvent : Event;


        void Unsubscribe(IListener listener);

        void Unsubscribe<TEvent>(IListener<TEvent> listener) where TEvent : Event;
    }
}
