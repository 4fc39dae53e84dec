/*
 * A SignalR hub, exposed to browsers as "central", that relays a browser's session to the star
 * side. The session id comes from the "s" query-string value. Connect and reconnect register the
 * connection with the session manager and ask the star context for a paired-camera check.
 * Disconnect hands off to the session manager, which decides whether and when to send an unpair
 * notice. Client calls update cached state, forward camera commands with JSON-serialized data, or
 * unpair a camera, each keyed by that session id.
 */
using System;
using System.Threading.Tasks;

using log4net;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using Newtonsoft.Json;

using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Services;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.SignalR
{
    /// <summary>
    /// Browser clients address the hub by this name, so renaming the class alone does not change
    /// what they call.
    /// </summary>
    [HubName("central")]
    public class WebsiteHub : Hub
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebsiteHub));
        private readonly IStarContext starContext;
        private readonly IBrowserStateCache browserStateCache;
        private readonly IBrowserSessionManager browserSessionManager;
        private readonly IGetUserFromContext getUserFromContext;

        public WebsiteHub(
            IStarContext starContext,
            IBrowserStateCache browserStateCache,
            IBrowserSessionManager browserSessionManager,
            IGetUserFromContext currentUserFromContext)
        {
            this.starContext = starContext ?? throw new ArgumentNullException(nameof(starContext));
            this.browserStateCache = browserStateCache ?? throw new ArgumentNullException(nameof(browserStateCache));
            this.browserSessionManager = browserSessionManager ?? throw new ArgumentNullException(nameof(browserSessionManager));
            getUserFromContext = currentUserFromContext ?? throw new ArgumentNullException(nameof(currentUserFromContext));
        }

        /// <summary>
        /// Read from the connection's query string on each access rather than stored on the hub
        /// instance.
        /// </summary>
        private string SessionId => Context.QueryString.Get("s");

        public override async Task OnConnected()
        {
            var connectionId = Context.ConnectionId;
            var sessionId = SessionId;
            Log.InfoFormat("OnConnected - SessionId: '{0}' ConnectionId '{1}' StaffUser: '{2}'", sessionId, Context.ConnectionId, GetStaffUserIdFromContext());
            browserSessionManager.BrowserConnected(connectionId, sessionId);
            // Reconnects repeat this check, so a browser coming back after a drop asks again about
            // its paired camera.
            await starContext.PairedCameraCheck(sessionId);

            await base.OnConnected();
        }

        public override async Task OnReconnected()
        {
            var sessionId = SessionId;
            Log.InfoFormat("OnReconnected - SessionId: '{0}' ConnectionId '{1}' StaffUser: '{2}'", sessionId, Context.ConnectionId, GetStaffUserIdFromContext());
            browserSessionManager.BrowserConnected(Context.ConnectionId, sessionId);
            await starContext.PairedCameraCheck(sessionId);

            await base.OnReconnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            Log.InfoFormat("OnDisconnected - SessionId: '{0}' ConnectionId {1}", SessionId, Context.ConnectionId);
            // The session manager either sends the unpair notice at once (USB) or queues the
            // session for its cleanup sweep.
            browserSessionManager.BrowserDisconnected(Context.ConnectionId, SessionId);
            return base.OnDisconnected(stopCalled);
        }

        public async Task UpdateState(ClientStateDto state)
        {
            var staffUserId = GetStaffUserIdFromContext();
            Log.InfoFormat("UpdateState - SessionId: '{0}' Patient: '{1}' Mode: '{2}' Muted: '{3}' User: '{4}'", SessionId, state.PatientId, state.Mode, state.Muted, staffUserId);
            // Updates from a connection without a resolvable staff user are logged and dropped, so
            // neither the cache nor the star changes.
            if (!staffUserId.HasValue)
            {
                Log.Error("Unable to authenticate user. Star is not being updated.");
                return;
            }

            var starState = browserStateCache.ConvertAndCache(SessionId, staffUserId.Value, state);
            // The StarState returned by the cache is sent even when the cache kept a newer entry
            // for this session.
            await starContext.UpdateState(SessionId, starState);
        }

        public async Task CameraCommand(Models.CameraCommand command, object data)
        {
            string extraData = null;
            if (data != null)
            {
                // Arbitrary command data is forwarded as a JSON string, and null data stays null
                // rather than becoming the text "null".
                extraData = JsonConvert.SerializeObject(data);
            }

            Log.InfoFormat("CameraCommand - SessionId: '{0}' Command: '{1}'", SessionId, command);
            await starContext.CameraCommand(SessionId, command, extraData);
        }

        public Task UnpairCamera(string serial)
        {
            var sessionId = SessionId;
            Log.InfoFormat("UnpairCamera - SessionId: '{0}' Serial '{1}'", sessionId, serial);
            // Unlike the session managers' notices, this one carries the caller's serial.
            return starContext.CameraUnpaired(sessionId, serial);
        }

        private Guid? GetStaffUserIdFromContext()
        {
            // UpdateState treats a null result as an unauthenticated caller.
            return getUserFromContext.GetCurrentStaffUserId(Context);
        }
    }
}
