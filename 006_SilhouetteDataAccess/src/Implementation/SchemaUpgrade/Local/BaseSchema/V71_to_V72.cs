/*
 * Upgrades schema 7.1 to 7.2 in two scripted steps: first the embedded base schema script, then
 * the standalone data script. It then returns the upgraded schema version.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.1", UpgradedSchemaVersion = "7.2", IsConnect = true)]
	class V71_to_V72 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V71_to_V72.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V71_to_V72.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
