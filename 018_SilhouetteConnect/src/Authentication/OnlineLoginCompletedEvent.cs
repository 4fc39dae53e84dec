namespace Silhouette.Connect.Authentication
{
    using Silhouette.Common.EventAggregation;

    /// <summary>
    /// Published when the sign-in through the system browser has ended, successfully or not.
    /// </summary>
    public class OnlineLoginCompletedEvent : Event
    {
        public OnlineLoginCompletedEvent(bool success)
        {
            this.Success = success;
        }

        public bool Success { get; }
    }
}
