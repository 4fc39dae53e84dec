/*
 * Upgrades schema 8.0 to 8.1 by running the embedded base schema script and then the standalone
 * data script, and returns the upgraded schema version. There are no code-driven data steps.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.0", UpgradedSchemaVersion = "8.1", IsConnect = true)]
	class V80_to_V81 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V80_to_V81.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V80_to_V81.sql"); 

            return GetUpgradedSchemaVersion();
		}
	}
}
