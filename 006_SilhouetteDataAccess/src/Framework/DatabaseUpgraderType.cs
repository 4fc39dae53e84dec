/*
 * Names three upgrader variants: one central and two connect kinds.
 */
namespace Silhouette.DataAccess.Framework
{
    public enum DatabaseUpgraderType
    {
        SilhouetteCentral,

        SilhouetteConnectStandalone,

        SilhouetteConnectSyncing
    }
}
