namespace Silhouette.Scanner.Star1Cable
{
    public interface IMessageDispatcher
    {
        /// <summary>
        /// Hands a cable message on for dispatch.
        /// </summary>
        void Post(Star1CableMessage message);
    }
}
