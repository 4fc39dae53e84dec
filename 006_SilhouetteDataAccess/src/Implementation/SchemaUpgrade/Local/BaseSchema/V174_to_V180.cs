/*
 * Upgrades schema 17.4 to 18.0 in one step: V174_V180_Upgrades runs its work, then the upgraded
 * schema version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.4", UpgradedSchemaVersion = "18.0", IsConnect = true)]
    internal class V174_to_V180 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            new V174_V180_Upgrades(this).Run();

            return GetUpgradedSchemaVersion();
        }
    }
}
