/*
 * Moves a local database from 16.5 to 16.6 by running V165_V166_Upgrades on this item, with no
 * script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "16.5", UpgradedSchemaVersion = "16.6", IsConnect = true)]
	internal class V165_to_V166 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V165_V166_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
