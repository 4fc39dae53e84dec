/*
 * Moves a server database from 9.3 to 9.4 by running the embedded BaseSchema V93_to_V94.sql script
 * and then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.3", UpgradedSchemaVersion = "9.4", IsConnect = false)]
	internal class V93_to_V94 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V93_to_V94.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
