/*
 * Moves a local database from 16.2 to 16.3 by running V162_V163_Upgrades on this item, with no
 * script resource, and then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.2", UpgradedSchemaVersion = "16.3", IsConnect = true)]
    internal class V162_to_V163 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V162_V163_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
