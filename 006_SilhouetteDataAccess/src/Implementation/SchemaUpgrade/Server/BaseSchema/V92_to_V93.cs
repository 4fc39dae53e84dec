/*
 * Moves a server database from 9.2 to 9.3 by running the embedded BaseSchema V92_to_V93.sql script
 * and then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.2", UpgradedSchemaVersion = "9.3", IsConnect = false)]
	internal class V92_to_V93 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V92_to_V93.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
