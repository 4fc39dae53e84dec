/*
 * Declares full or patient-restricted synchronisation, retry, cancellation and a busy flag. Each
 * run reports through a progress reporter and returns a SyncResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Silhouette.Connect.Sync;

public interface ISynchronisationService
{
    Task<SyncResult> Synchronise(ISynchronisationProgressReporter progressReporter);
    Task<SyncResult> Synchronise(ISynchronisationProgressReporter progressReporter, 
        IReadOnlyList<Guid> patientsToSync, bool downloadRemovedPatients);

    Task<SyncResult> Retry(ISynchronisationProgressReporter progressReporter);
    Task CancelSynchronization();
    bool IsSynchronizing { get; }
}
