using System;
using Silhouette.M2.Models;

namespace Galtetec.Scanner
{
    /// <summary>
    /// The camera's link to the camera hub of SilhouetteCentral.
    /// </summary>
    public interface ISignalRConnection : IDisposable
    {
        event Action CameraUnpaired;

        event Action<CameraCommand, object> CameraCommand;

        event Action<StarState> StateUpdated;

        event Action Closed;

        Uri SilhouetteCentralUri { get; }

        void Connect();

        void Disconnect();

        void NotifyShutdown();

        void SendCommand(CameraCommand command, object data = null);
    }
}
