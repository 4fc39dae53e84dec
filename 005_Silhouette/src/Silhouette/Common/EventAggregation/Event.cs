namespace Silhouette.Common.EventAggregation
{
	/// <summary>Base class for events that are published using an <see cref="IEventPublisher"/>.</summary>
	public abstract class Event
	{
		/// <summary>Initialises a new instance of the <see cref="Event"/> class.</summary>
		protected Event()
		{
			// default constructor
		}
	}
}
