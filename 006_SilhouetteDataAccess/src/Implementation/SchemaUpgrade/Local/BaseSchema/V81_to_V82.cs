/*
 * Upgrades schema 8.1 to 8.2 with two scripts run in order, first the base schema script and then
 * the standalone data script. It then returns the upgraded schema version.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.1", UpgradedSchemaVersion = "8.2", IsConnect = true)]
	class V81_to_V82 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V81_to_V82.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V81_to_V82.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
