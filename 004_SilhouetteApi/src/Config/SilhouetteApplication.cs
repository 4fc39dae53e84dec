/*
 * Which deployment the application runs as: central, standalone Connect, or syncing Connect.
 */
namespace Silhouette.Api.Config
{
    public enum SilhouetteApplication
    {
        SilhouetteCentral,
        SilhouetteConnectStandalone,
        SilhouetteConnectSyncing
    }
}
