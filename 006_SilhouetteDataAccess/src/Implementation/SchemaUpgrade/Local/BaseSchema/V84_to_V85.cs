/*
 * Upgrades schema 8.4 to 8.5 by running the base schema script and then the standalone data
 * script, in that order, and returns the upgraded schema version. There are no code steps.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.4", UpgradedSchemaVersion = "8.5", IsConnect = true)]
	internal class V84_to_V85 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V84_to_V85.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V84_to_V85.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
