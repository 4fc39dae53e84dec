/*
 * Lets callers stop and restart idle-time tracking on an implementing view.
 */
namespace Silhouette.Connect.UI.Views;

public interface ITrackIdleTime
{
    void StopIdleTracking();
    void StartIdleTracking();
}
