/*
 * Moves a local database from 16.7 to 16.8 without running any script or upgrade class; OnUpgrade
 * only returns GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.7", UpgradedSchemaVersion = "16.8", IsConnect = true)]
	internal class V167_to_V168 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			// Nothing to do. Schema just for update
			return this.GetUpgradedSchemaVersion();
		}
	}
}
