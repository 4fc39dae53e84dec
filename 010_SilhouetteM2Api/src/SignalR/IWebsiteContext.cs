/*
 * Holds the fixed session id for wired USB connections, plus the notifications sent to website
 * clients about image captures, deletions, assignments, camera pairing and disconnection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.M2.Api.SignalR
{
    public static class WiredSessionId
    {
        /// <summary>
        /// PingController looks up browser sessions under this id whenever the application type
        /// reports a USB connection.
        /// </summary>
        public const string Value = "7b64c5c5-5612-44a6-af41-170d4c731c0f";
    }

    /// <summary>
    /// Interface for the website
    /// </summary>
    public interface IWebsiteContext
    {
        Task NotifyImageCapture(RawImageViewModel rawImageViewModel);

        Task NotifyImageDeleted(RawImageViewModel rawImageViewModel);

        Task NotifyImagesAssigned(ImagesAssignedDto imageCaptures);

        Task NotifyImagesReturnedToBucket(IList<RawImageViewModel> imageCaptures);

        Task NotifyImageSetCaptureCompleted(Guid patientId, Guid imageSetId);

        dynamic AllClients { get; }

        /// <summary>
        /// Unlike the other notifications, this one yields a bool result that the caller awaits.
        /// </summary>
        Task<bool> CameraPaired(string sessionId, M2.Models.CameraPairedDto cameraPairedDto);

        Task CameraDisconnected(string sessionId, string cameraSerial);
    }
}
