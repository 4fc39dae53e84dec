namespace Silhouette.Connect.Authentication
{
    using Silhouette.Common.EventAggregation;

    /// <summary>
    /// Published when the sign-in through the system browser starts.
    /// </summary>
    public class OnlineLoginStartedEvent : Event
    {
    }
}
