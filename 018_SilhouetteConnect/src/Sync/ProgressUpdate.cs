/*
 * A delegate that receives a single integer progress value for update callbacks.
 */
namespace Silhouette.Connect.Sync;

public delegate void ProgressUpdate(int progress);
