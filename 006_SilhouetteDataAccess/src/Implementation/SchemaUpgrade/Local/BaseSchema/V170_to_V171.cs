/*
 * Moves a local database from 17.0 to 17.1 by running V170_V171_Upgrades on this item, with no
 * script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "17.0", UpgradedSchemaVersion = "17.1", IsConnect = true)]
	internal class V170_to_V171 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V170_V171_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
