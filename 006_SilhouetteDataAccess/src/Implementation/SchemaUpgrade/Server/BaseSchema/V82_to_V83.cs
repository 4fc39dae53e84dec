/*
 * Moves a server database from 8.2 to 8.3 by building StaffGroupPermissionsUpgrade around this
 * item and running it, with no script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.2", UpgradedSchemaVersion = "8.3", IsConnect = false)]
    internal class V82_to_V83 : DatabaseUpgradeItem
    {		
		protected override System.Version OnUpgrade()
		{
			StaffGroupPermissionsUpgrade staffGroupPermissionsUpgrade = new StaffGroupPermissionsUpgrade(this);
			staffGroupPermissionsUpgrade.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
