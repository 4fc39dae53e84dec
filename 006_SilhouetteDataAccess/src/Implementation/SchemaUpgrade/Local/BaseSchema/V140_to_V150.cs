/*
 * Moves a local database from 14.0 to 15.0. The embedded V140_to_V150.sql script runs first, then
 * V140_V150_Upgrades is built around this item and run, and GetUpgradedSchemaVersion's result is
 * returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "14.0", UpgradedSchemaVersion = "15.0", IsConnect = true)]
	internal class V140_to_V150 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V140_to_V150.sql");
			var upgrader = new V140_V150_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
