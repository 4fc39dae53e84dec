/*
 * Per-session star state: ConvertAndCache turns a staff user's client state into a StarState kept
 * under the session id, which TryGetState reads and RemoveState drops.
 */
using System;
using System.Collections.Concurrent;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Services
{
    public interface IBrowserStateCache
    {
        StarState ConvertAndCache(string sessionId, Guid staffUserId, ClientStateDto state);

        void RemoveState(string sessionId);
        
        bool TryGetState(string sessionId, out StarState state);
    }
}
