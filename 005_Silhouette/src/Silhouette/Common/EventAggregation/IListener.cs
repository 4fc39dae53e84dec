/*
 * Handles one event type; the in modifier lets a base-event listener serve derived events.
 */
namespace Silhouette.Common.EventAggregation
{
    public interface IListener<in TEvent> : IListener where TEvent : Event
    {
        void Handle(TEvent receivedEvent);
    }
}
