/*
 * Moves a local database from 13.0 to 14.0. The embedded V130_to_V140.sql script runs first, then
 * V130_V140_Upgrades is built around this item and run, and GetUpgradedSchemaVersion's result is
 * returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "13.0", UpgradedSchemaVersion = "14.0", IsConnect = true)]
	internal class V130_to_V140 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V130_to_V140.sql");
			var upgrader = new V130_V140_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
