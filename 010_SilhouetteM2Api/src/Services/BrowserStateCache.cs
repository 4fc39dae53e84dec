/*
 * Converts a browser's ClientStateDto into a StarState, loading the patient record when an id is
 * given. It keeps the newest StarState per session in a concurrent dictionary. Entries are read by
 * session id and dropped by the session manager's cleanup.
 */
using System;
using System.Collections.Concurrent;

using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Services
{
    public class BrowserStateCache : IBrowserStateCache
    {
        private readonly IM2APIPersistence persistence;
        private readonly ConcurrentDictionary<string, StarState> currentState = new ConcurrentDictionary<string, StarState>();

        public BrowserStateCache(IM2APIPersistence persistence)
        {
            this.persistence = persistence ?? throw new ArgumentNullException(nameof(persistence));
        }

        public StarState ConvertAndCache(string sessionId, Guid staffUserId, ClientStateDto state)
        {
            PatientDto patient = null;
            if (state.PatientId.HasValue)
            {
                patient = persistence.LoadPatientDto(state.PatientId.Value);
            }

            var starState = new StarState
            {
                Mode = state.Mode,
                StaffUserId = staffUserId,
                Patient = patient,
                Muted = state.Muted,
                TimeStamp = state.TimeStamp,
            };

            // When an entry already exists, it is replaced only if the new timestamp is strictly
            // later. For example, an update stamped t=5 that arrives after one stamped t=7 is not
            // cached, yet the new StarState is still returned to the caller.
            currentState.AddOrUpdate(sessionId, starState, (key, oldValue) =>
                starState.TimeStamp > oldValue.TimeStamp ? starState : oldValue);

            return starState;
        }

        public bool TryGetState(string sessionId, out StarState state)
        {
            return currentState.TryGetValue(sessionId, out state);
        }

        public void RemoveState(string sessionId)
        {
            // Removing a session that is not present does nothing.
            currentState.TryRemove(sessionId, out _);
        }
    }
}
