/*
 * Pushes server events about image captures, image assignment and camera pairing out to browsers
 * through a SignalR hub context. Image events are broadcast to every connected client as dynamic
 * calls, so each method name must match a handler defined on the client side. Camera events go to
 * a single browser: its connection id is looked up from a session id through the browser session
 * manager. Targeted sends report whether a connection was found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Services;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.SignalR
{
    public class WebsiteContext : IWebsiteContext
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebsiteContext));
        private readonly IHubContext hubContext;
        private readonly IBrowserSessionManager browserSessionManager;

        public WebsiteContext(IHubContext hubContext, IBrowserSessionManager browserSessionManager)
        {
            this.hubContext = hubContext ?? throw new ArgumentNullException(nameof(hubContext));
            this.browserSessionManager = browserSessionManager ?? throw new ArgumentNullException(nameof(browserSessionManager));
        }

        /// <summary>
        /// Typed as dynamic, so callers can invoke any client method name without compile-time
        /// checking.
        /// </summary>
        public dynamic AllClients => hubContext.Clients.All;

        public async Task NotifyImageCapture(RawImageViewModel rawImageViewModel)
        {
            if (rawImageViewModel == null)
            {
                throw new ArgumentNullException(nameof(rawImageViewModel));
            }

            await hubContext.Clients.All.notifyImageCapture(rawImageViewModel);
        }

        public async Task NotifyImageDeleted(RawImageViewModel rawImageViewModel)
        {
            if (rawImageViewModel == null)
            {
                throw new ArgumentNullException(nameof(rawImageViewModel));
            }

            await hubContext.Clients.All.notifyImageDeleted(rawImageViewModel);
        }

        public async Task NotifyImagesAssigned(ImagesAssignedDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            await hubContext.Clients.All.notifyImagesAssigned(dto);
        }

        public async Task NotifyImagesReturnedToBucket(IList<RawImageViewModel> imageCaptures)
        {
            // A null list is replaced by an empty one, so clients receive an empty array rather
            // than null.
            await hubContext.Clients.All.notifyImagesReturnedToBucket(imageCaptures ?? new List<RawImageViewModel>());
        }

        public async Task NotifyImageSetCaptureCompleted(Guid patientId, Guid imageSetId)
        {
            await hubContext.Clients.All.notifyImageSetCaptureCompleted(patientId, imageSetId);
        }
        
        public Task CameraDisconnected(string sessionId, string cameraSerial)
        {
            Log.InfoFormat("Sending CameraDisconnected to session: '{0}'. Serial: '{1}'", sessionId, cameraSerial);
            // The Task<bool> from SendToBrowser is returned as a plain Task, so callers cannot see
            // whether the session had a connection.
            return SendToBrowser(sessionId, client => client.cameraDisconnected(cameraSerial));
        }

        public Task<bool> CameraPaired(string sessionId, CameraPairedDto cameraPairedDto)
        {
            // cameraPairedDto is read here before anything else, so a null dto throws when the log
            // line reads its serial.
            Log.InfoFormat("Sending CameraPaired message to session: '{0}'. Serial: '{1}'", sessionId, cameraPairedDto.CameraSerial);
            return SendToBrowser(sessionId, client => client.cameraPaired(cameraPairedDto));
        }
        
        /// <summary>
        /// Only if the session manager maps sessionId to a connection id does the callback run,
        /// receiving that one connection's dynamic proxy; true then means the call was sent, false
        /// means no mapping was found and nothing was sent.
        /// </summary>
        private async Task<bool> SendToBrowser(string sessionId, Func<dynamic, Task> callBrowserMethod)
        {
            if (browserSessionManager.TryGetBrowserConnectionId(sessionId, out var browserConnectionId))
            {
                await callBrowserMethod(hubContext.Clients.Client(browserConnectionId));
                return true;
            }

            return false;
        }
    }
}
