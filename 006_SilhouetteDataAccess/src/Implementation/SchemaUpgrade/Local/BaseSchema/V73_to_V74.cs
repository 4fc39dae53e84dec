/*
 * Upgrades schema 7.3 to 7.4 by running the embedded base schema script, then the standalone data
 * script, and returns the upgraded schema version when both have run.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.3", UpgradedSchemaVersion = "7.4", IsConnect = true)]
	class V73_to_V74 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V73_to_V74.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V73_to_V74.sql");

			return GetUpgradedSchemaVersion();
		}
	}
}
