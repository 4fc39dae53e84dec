/*
 * Moves a local database from 16.4 to 16.5 by running V164_V165_Upgrades on this item, with no
 * script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.4", UpgradedSchemaVersion = "16.5", IsConnect = true)]
	internal class V164_to_V165 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V164_V165_Upgrades(this);
			upgrader.Run();
			return GetUpgradedSchemaVersion();
		}
	}
}
