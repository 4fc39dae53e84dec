/*
 * Moves a local database from 16.3 to 16.4 by running V163_V164_Upgrades on this item, with no
 * script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.3", UpgradedSchemaVersion = "16.4", IsConnect = true)]
	internal class V163_to_V164 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V163_V164_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
