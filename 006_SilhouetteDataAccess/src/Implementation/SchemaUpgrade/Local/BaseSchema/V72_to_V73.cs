/*
 * Upgrades schema 7.2 to 7.3 by executing the base schema script followed by the standalone data
 * script, then returns the upgraded schema version. It has no code-driven steps.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.2", UpgradedSchemaVersion = "7.3", IsConnect = true)]
	class V72_to_V73 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V72_to_V73.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V72_to_V73.sql");

			return GetUpgradedSchemaVersion();
		}
	}
}
