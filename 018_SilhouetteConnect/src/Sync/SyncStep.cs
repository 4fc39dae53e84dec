/*
 * Names the synchronisation steps that the progress reporter callbacks identify.
 */
namespace Silhouette.Connect.Sync;

public enum SyncStep
{
    Login,
    UploadFiles,
    Sync,
    DownloadDatabase,
    RestoreDatabase,
    DownloadFiles,
    DownloadSystemFiles
}
