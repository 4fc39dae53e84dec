/*
 * Upgrades schema 8.3 to 8.4 by executing the embedded base schema script followed by the
 * standalone data script, then returning the upgraded schema version. This step has no code-driven
 * data changes between the scripts.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.Local;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.3", UpgradedSchemaVersion = "8.4", IsConnect = true)]
	class V83_to_V84 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V83_to_V84.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V83_to_V84.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
