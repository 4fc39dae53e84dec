/*
 * Upgrades schema 3.0 to 4.0 by running a single embedded base schema script and returning the
 * upgraded schema version. This step has no standalone data script and no code-driven data step.
 */
using System;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "3.0", UpgradedSchemaVersion = "4.0", IsConnect = true)]
	class V3_to_V4 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V3_to_V4.sql");
            
			return GetUpgradedSchemaVersion();
		}
	}
}
