/*
 * Moves a server database from 9.0 to 9.1 by building RulerWithoutBoundaryUpgrade around this item
 * and running it, with no script, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.0", UpgradedSchemaVersion = "9.1", IsConnect = false)]
	internal class V90_to_V91 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			RulerWithoutBoundaryUpgrade rulerWithoutBoundaryUpgrade = new RulerWithoutBoundaryUpgrade(this);
			rulerWithoutBoundaryUpgrade.Run();
			return this.GetUpgradedSchemaVersion();
		}
	}
}
