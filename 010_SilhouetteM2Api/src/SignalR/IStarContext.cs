namespace Silhouette.M2.Api.SignalR
{
    /// <summary>
    /// Interface for the star
    /// </summary>
    public interface IStarContext
    {
        /// <summary>
        /// Notify the star that the current camera has been unpaired
        /// </summary>
        System.Threading.Tasks.Task CameraUnpaired(string sessionId, string serial = "");

        /// <summary>
        /// Send a command to the star to perform operation on the camera
        /// </summary>
        System.Threading.Tasks.Task CameraCommand(string sessionId, Models.CameraCommand command, string jsonData);

        /// <summary>
        /// Pushes a StarState to the star of the given session.
        /// </summary>
        System.Threading.Tasks.Task UpdateState(string sessionId, Models.StarState starState);

        System.Threading.Tasks.Task PairedCameraCheck(string sessionId);
    }
}
