/*
 * Sync change states: Unchanged is 0, Changed 1, New 2.
 */
namespace Silhouette.DataAccess.Framework
{
    public enum ModSyncState
    {
        Unchanged = 0,
        Changed,
        New
    }
}
