/*
 * Upgrades schema 7.0 to 7.1 by running the base schema script and then the standalone data
 * script, and returns the upgraded schema version. There are no code steps.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.0", UpgradedSchemaVersion = "7.1", IsConnect = true)]
	class V70_to_V71 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V70_to_V71.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V70_to_V71.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
