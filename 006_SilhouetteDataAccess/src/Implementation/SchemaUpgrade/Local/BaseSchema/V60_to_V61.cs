/*
 * Upgrades schema 6.0 to 6.1 by running the base schema script and then the standalone data
 * script, in that order, before returning the upgraded schema version. There is no code-driven
 * data step.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "6.0", UpgradedSchemaVersion = "6.1", IsConnect = true)]
	class V60_to_V61 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V60_to_V61.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V60_to_V61.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
