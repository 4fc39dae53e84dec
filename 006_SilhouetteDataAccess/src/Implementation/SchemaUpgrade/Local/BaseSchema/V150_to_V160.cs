/*
 * Moves a local database from 15.0 to 16.0 by running V150_V160_Upgrades on this item, with no
 * script resource, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "15.0", UpgradedSchemaVersion = "16.0", IsConnect = true)]
	internal class V150_to_V160 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			var upgrader = new V150_V160_Upgrades(this);
			upgrader.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
