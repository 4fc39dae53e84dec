using System;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Several attributes may sit on one upgrade class, one per product, so the same item can be
    /// registered for both Central and Connect with different version pairs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    sealed class DatabaseUpgradeItemAttribute : Attribute
    {
        public DatabaseUpgradeItemAttribute()
        {
            IsConnect = false;
        }

        /// <summary>
        /// Parsed with new Version, so it must be a dotted version string such as "17.3" or
        /// construction of the upgrader throws.
        /// </summary>
        public string OriginalSchemaVersion { get; set; }

        public string UpgradedSchemaVersion { get; set; }

        /// <summary>
        /// Relates to the SilhouetteCentral and SilhouetteConect changeovers. If it is SilhouetteCentral, then false.
        /// If it is true, then this is for SilhouetteConnect.
        /// </summary>
        public bool IsConnect { get; set; }
    }
}
