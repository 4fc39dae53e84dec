/*
 * Lists the outcomes a synchronisation step can report. They cover success and cancellation,
 * upgrade and login problems, server licensing and reachability, and database download or restore
 * failures.
 */
namespace Silhouette.Connect.Sync;

public enum SyncStepResult
{
    Succeeded,
    Unsuccessful,
    UserCanceled,
    UpgradeRequired,
    UpgradeRequiredButNotPossible,
    DatabaseMissingRestartRequired,
    DownloadDatabaseFailed,
    AccountDisabled,
    UserDoesNotHaveSyncPermission,
    IncorrectLogin,
    SilhouetteCentralUnlicensed,
    SilhouetteCentralUnreachable,
    GenericError,
    RetryDataMissing,
    RestoreFailedKeptCurrent,
    RestoreFailedCurrentLost
}
