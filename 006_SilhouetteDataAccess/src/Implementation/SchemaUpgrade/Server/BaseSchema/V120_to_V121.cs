/*
 * Moves the schema from 12.0 to 12.1, under IsConnect false: the SQL script runs first, then a
 * V120_V121_Upgrades helper built around this item runs, and the upgraded version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "12.0", UpgradedSchemaVersion = "12.1", IsConnect = false)]
    internal class V120_to_V121 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V120_to_V121.sql");
            // The helper is given this item and runs only after the script has finished.
            var upgrades = new V120_V121_Upgrades(this);
            upgrades.Run();
            return GetUpgradedSchemaVersion();
        }
    }
}
