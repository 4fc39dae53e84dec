/*
 * Moves the schema from 10.0 to 11.0, under IsConnect false: the SQL script runs first, then a
 * V100_V110_Upgrades helper built around this item runs, and the upgraded version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "10.0", UpgradedSchemaVersion = "11.0", IsConnect = false)]
    class V100_to_V110 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V100_to_V110.sql");
            // The helper is given this item and runs only after the script has finished.
            V100_V110_Upgrades upgrades = new V100_V110_Upgrades(this);
            upgrades.Run();
            return GetUpgradedSchemaVersion();
        }
    }
}
