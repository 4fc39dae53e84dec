/*
 * Moves a local database from 16.8 to 16.9 without running any script or upgrade class; OnUpgrade
 * only returns GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.8", UpgradedSchemaVersion = "16.9", IsConnect = true)]
	internal class V168_to_V169 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			// Nothing to do. Schema just for update
			return this.GetUpgradedSchemaVersion();
		}
	}
}
