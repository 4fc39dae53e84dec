/*
 * Moves a local database from 12.0 to 12.1. The embedded V120_to_V121.sql script runs first, then
 * V120_V121_Upgrades is built around this item and run, and the result of GetUpgradedSchemaVersion
 * is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "12.0", UpgradedSchemaVersion = "12.1", IsConnect = true)]
	internal class V120_to_V121 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V120_to_V121.sql");
			V120_V121_Upgrades v110_V121_Upgrades = new V120_V121_Upgrades(this);
			v110_V121_Upgrades.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
