/*
 * Upgrades schema 5.0 to 6.0 by executing one embedded base schema script and returning the
 * upgraded schema version. There is no standalone data script or code step.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "5.0", UpgradedSchemaVersion = "6.0", IsConnect = true)]
	class V5_to_V6 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V5_to_V6.sql"); 

			return GetUpgradedSchemaVersion();
		}
	}
}
