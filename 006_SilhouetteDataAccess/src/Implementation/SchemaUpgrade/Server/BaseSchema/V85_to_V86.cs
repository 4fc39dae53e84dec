/*
 * Moves a server database from 8.5 to 8.6. The BaseSchema V85_to_V86.sql script runs first, then
 * the StandaloneData one, and only after both does V85_V86_Upgrades run on this item, before
 * GetUpgradedSchemaVersion's result is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.5", UpgradedSchemaVersion = "8.6", IsConnect = false)]
    internal class V85_to_V86 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V85_to_V86.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V85_to_V86.sql");
			V85_V86_Upgrades v85_V86_Upgrades = new V85_V86_Upgrades(this);
			v85_V86_Upgrades.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
