/*
 * Moves a local database from 12.1 to 13.0. The embedded V121_to_V130.sql script runs first, then
 * V121_V130_Upgrades is built around this item and run, and the result of GetUpgradedSchemaVersion
 * is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "12.1", UpgradedSchemaVersion = "13.0", IsConnect = true)]
	internal class V121_to_V130 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V121_to_V130.sql");
			V121_V130_Upgrades v121_V130_Upgrades = new V121_V130_Upgrades(this);
			v121_V130_Upgrades.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
