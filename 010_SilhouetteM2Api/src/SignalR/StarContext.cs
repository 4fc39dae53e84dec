#region Imports

using System;
using System.Threading.Tasks;

using Microsoft.AspNet.SignalR;

// DTO
using Silhouette.M2.Models;

#endregion // Imports

namespace Silhouette.M2.Api.SignalR
{
    /// <summary>
    /// Star context for invoking Client SignalR methods
    /// </summary>
    public class StarContext : IStarContext
    {
        private readonly IHubContext starHubContext;

        /// <summary>
        /// Initialize the Star API SignalR context
        /// </summary>
        /// <param name="hubContext">Star HUB to create context</param>
        public StarContext(IHubContext hubContext)
        {
            // A null hub context fails at construction instead of on the first send.
            starHubContext = hubContext ?? throw new ArgumentNullException("hubContext");
        }

        /// <summary>
        /// Camera unpaired
        /// </summary>
        /// <param name="sessionId">Client session ID</param>
        /// <param name="serial">Camera serial number</param>
        /// <returns>SignalR task</returns>
        public Task CameraUnpaired(string sessionId, string serial = "")
        {
            return SendCameraUnpaired(GetGroupTarget(sessionId), serial);
        }

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="sessionId">Client session ID</param>
        /// <param name="starState">Server state object</param>
        /// <returns>SignalR task</returns>
        public Task UpdateState(string sessionId, StarState starState)
        {
            return SendUpdateState(GetGroupTarget(sessionId), starState);
        }

        /// <summary>
        /// Ask client if is still paired
        /// </summary>
        /// <param name="sessionId">Client session ID</param>
        /// <returns>SignalR task</returns>
        public Task PairedCameraCheck(string sessionId)
        {
            // Dispatched dynamically to the client handler "PairedCameraCheck"; renaming this call
            // changes the message name clients listen for.
            return GetGroupTarget(sessionId).PairedCameraCheck();
        }

        /// <summary>
        /// Send command to client
        /// </summary>
        /// <param name="sessionId">Client session ID</param>
        /// <param name="command">Instruction command</param>
        /// <param name="jsonData">JSON data</param>
        /// <returns>Command status</returns>
        public Task CameraCommand(string sessionId, CameraCommand command, string jsonData)
        {
            // The command is sent as its integer value, so client handlers must agree on the enum
            // numbering; renumbering CameraCommand breaks existing clients.
            return GetGroupTarget(sessionId).CameraCommand((int)command, jsonData);
        }

        /// <summary>
        /// Fetch target client
        /// </summary>
        /// <param name="sessionId">Client session ID</param>
        /// <returns>Target group</returns>
        private dynamic GetGroupTarget(string sessionId)
        {
            // Each client session is addressed as a SignalR group named by its session ID, so
            // every connection joined to that group receives the call. The result is dynamic, so
            // method names invoked on it are resolved at runtime and become the client-side
            // handler names.
            return starHubContext.Clients.Group(sessionId);
        }

        #region Client Methods

        /// <summary>
        /// Camera unpaired
        /// </summary>
        /// <param name="target">Dynamic group to process command</param>
        /// <param name="serial">Camera serial number</param>
        /// <returns>Message delivery status</returns>
        /// <exception cref="ArgumentNullException">Target is missing</exception>
        public static Task SendCameraUnpaired(dynamic target, string serial)
        {
            if (target == null) throw new ArgumentNullException("target");

            // The serial defaults to an empty string when the caller omits it, and that value is
            // forwarded to clients unchanged.
            return target.CameraUnpaired(serial);
        }

        /// <summary>
        /// Update state
        /// </summary>
        /// <param name="target">Dynamic group to process command</param>
        /// <param name="state">Server state object</param>
        /// <returns>Message delivery status</returns>
        /// <exception cref="ArgumentNullException">Target is missing</exception>
        public static Task SendUpdateState(dynamic target, StarState state)
        {
            if (target == null) throw new ArgumentNullException("target");
            // State is checked here rather than in UpdateState so every caller of this static
            // helper gets the same guard before anything is sent.
            if (state == null) throw new ArgumentNullException("state");

            return target.UpdateState(state);
        }

        #endregion // Client Methods
    }
}
