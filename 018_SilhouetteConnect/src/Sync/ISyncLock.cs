using System;

namespace Silhouette.Connect.Sync;

/// <summary>
/// Interface that returns a lock from a TakeSyncLock call to prevent concurrent synchronisations.
/// </summary>
public interface ISyncLock
{
    /// <summary>
    /// Dispose the returned object to release the lock and allow the next synchronisation.
    /// </summary>
    IDisposable TakeSyncLock();
}
