/*
 * Upgrades schema 7.4 to 7.5 by running only the standalone data script, with no base schema
 * script, and then returns the upgraded schema version.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.4", UpgradedSchemaVersion = "7.5", IsConnect = true)]
	class V74_to_V75 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V74_to_V75.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
