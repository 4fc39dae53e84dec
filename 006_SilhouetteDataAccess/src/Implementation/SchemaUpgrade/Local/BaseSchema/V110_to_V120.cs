/*
 * Moves a local database from 11.0 to 12.0. The embedded V110_to_V120.sql script runs first, then
 * V110_V120_Upgrades is built around this item and run, and the result of GetUpgradedSchemaVersion
 * is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "11.0", UpgradedSchemaVersion = "12.0", IsConnect = true)]
	internal class V110_to_V120 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V110_to_V120.sql");
			V110_V120_Upgrades v110_V120_Upgrades = new V110_V120_Upgrades(this);
			v110_V120_Upgrades.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
