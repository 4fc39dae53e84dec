/*
 * Moves a local database from 10.0 to 11.0. The embedded V100_to_V110.sql script runs first, then
 * V100_V110_Upgrades is built around this item and run, and the result of GetUpgradedSchemaVersion
 * is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "10.0", UpgradedSchemaVersion = "11.0", IsConnect = true)]
	internal class V100_to_V110 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V100_to_V110.sql");
			V100_V110_Upgrades v100_V110_Upgrades = new V100_V110_Upgrades(this);
			v100_V110_Upgrades.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
