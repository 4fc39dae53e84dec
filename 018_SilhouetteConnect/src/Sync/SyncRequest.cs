/*
 * Immutable parameters for one sync: which patients to sync, whether removed patients are
 * downloaded, and device identity.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Connect.Sync
{
    public class SyncRequest
    {
        public SyncRequest(IReadOnlyList<Guid> patientIds, bool downloadRemovedPatients, string deviceId, Guid? deviceIdentifier)
        {
            // A null list becomes an empty array, so readers never need a null check.
            PatientIds = patientIds ?? Array.Empty<Guid>();
            DownloadRemovedPatients = downloadRemovedPatients;
            DeviceId = deviceId;
            DeviceIdentifier = deviceIdentifier;
        }

        public IReadOnlyList<Guid> PatientIds { get; }

        public bool DownloadRemovedPatients { get; }

        /// <summary>
        /// Each read builds a new Version from a fixed string.
        /// </summary>
        public Version SoftwareVersion => new Version("4.20.28.0");

        public string DeviceId { get; }

        public Guid? DeviceIdentifier { get; }
    }
}
