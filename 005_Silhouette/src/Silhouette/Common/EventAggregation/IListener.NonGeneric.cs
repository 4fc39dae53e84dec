namespace Silhouette.Common.EventAggregation
{
    /// <summary>
    /// Marks a listener; <see cref="IEventAggregator.Subscribe(IListener)"/> subscribes it to every event type
    /// for which it implements <see cref="IListener{TEvent}"/>.
    /// </summary>
    public interface IListener
    {
    }
}
