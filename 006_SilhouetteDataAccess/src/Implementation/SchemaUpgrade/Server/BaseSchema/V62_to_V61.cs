/*
 * Registers a step from schema 6.2 to 6.1 that runs no script or code and only returns
 * GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "6.2", UpgradedSchemaVersion = "6.1", IsConnect = false)]
    internal class V62_to_V61 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			// Do nothing
			return this.GetUpgradedSchemaVersion();
		}
	}
}
