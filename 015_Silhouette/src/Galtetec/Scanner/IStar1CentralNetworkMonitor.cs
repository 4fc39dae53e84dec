namespace Galtetec.Scanner
{
    public interface IStar1CentralNetworkMonitor
    {
        /// <summary>
        /// The session id, of the kind ISignalRConnectionFactory.Create takes.
        /// </summary>
        string SessionId { get; }

        void RestartConnectionTimer();
    }
}
