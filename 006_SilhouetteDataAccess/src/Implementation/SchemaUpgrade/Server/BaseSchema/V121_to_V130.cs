/*
 * Moves the schema from 12.1 to 13.0, under IsConnect false: the SQL script runs first, then a
 * V121_V130_Upgrades helper built around this item runs, and the upgraded version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "12.1", UpgradedSchemaVersion = "13.0", IsConnect = false)]
    internal class V121_to_V130 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V121_to_V130.sql");
            // The helper is given this item and runs only after the script has finished.
            var upgrades = new V121_V130_Upgrades(this);
            upgrades.Run();
            return GetUpgradedSchemaVersion();
        }
    }
}
