/*
 * Moves the schema from 11.0 to 12.0, under IsConnect false: the SQL script runs first, then a
 * V110_V120_Upgrades helper built around this item runs, and the upgraded version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "11.0", UpgradedSchemaVersion = "12.0", IsConnect = false)]
    internal class V110_to_V120 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V110_to_V120.sql");
            // The helper is given this item and runs only after the script has finished.
            var upgrades = new V110_V120_Upgrades(this);
            upgrades.Run();
            return GetUpgradedSchemaVersion();
        }
    }
}
