/*
 * Moves a local database from 16.1 to 16.2 by running V161_V162_Upgrades on this item, with no
 * script resource, and then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.1", UpgradedSchemaVersion = "16.2", IsConnect = true)]
    internal class V161_to_V162 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V161_V162_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
