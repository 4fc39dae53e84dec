/*
 * Brings the schema from version 0.0 to 9.2, under IsConnect false, by running the base schema
 * script and then the standalone data script in that order, and returns the upgraded version.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "0.0", UpgradedSchemaVersion = "9.2", IsConnect = false)]
    class V0_to_V92 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        { 
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V0_to_V92.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V0_to_V92.sql");
            return GetUpgradedSchemaVersion();
        }
     }
}
