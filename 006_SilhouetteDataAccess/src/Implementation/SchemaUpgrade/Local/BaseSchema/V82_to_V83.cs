/*
 * Upgrades schema 8.2 to 8.3 with no scripts of its own: StaffGroupPermissionsUpgrade does all the
 * work, and then the upgraded schema version is returned.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.2", UpgradedSchemaVersion = "8.3", IsConnect = true)]
	class V82_to_V83 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            StaffGroupPermissionsUpgrade upgrade = new StaffGroupPermissionsUpgrade(this);
            upgrade.Run();

			return GetUpgradedSchemaVersion();
		}
	}
}
