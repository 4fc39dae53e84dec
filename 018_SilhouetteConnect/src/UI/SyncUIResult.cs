/*
 * Lists the outcomes of the sync user interface: success, failure, or a request to log off or
 * exit.
 */
namespace Silhouette.Connect.UI;

public enum SyncUIResult
{
    Success,
    Failure,
    LogOffOrApplicationExitRequested
}
