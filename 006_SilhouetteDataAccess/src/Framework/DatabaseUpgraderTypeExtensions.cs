using Silhouette.Common.Data;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Maps the three upgrader types onto the two product families that the upgrade attributes
    /// distinguish.
    /// </summary>
    public static class DatabaseUpgraderTypeExtensions
    {
        /// <summary>
        /// Returns whether the specified <see cref="DatabaseUpgraderType"/> applies to SilhouetteConnect.
        /// </summary>
        public static bool IsSilhouetteConnect(this DatabaseUpgraderType upgraderType)
        {
            // Both Connect variants share one set of upgrade items, because the attribute only
            // carries a bool.
            return upgraderType == DatabaseUpgraderType.SilhouetteConnectStandalone ||
                upgraderType == DatabaseUpgraderType.SilhouetteConnectSyncing;
        }

        /// <summary>
        /// Returns whether the specified <see cref="DatabaseUpgraderType"/> applies to SilhouetteCentral.
        /// </summary>
        public static bool IsSilhouetteCentral(this DatabaseUpgraderType upgraderType)
        {
            return upgraderType == DatabaseUpgraderType.SilhouetteCentral;
        }
    }
}
