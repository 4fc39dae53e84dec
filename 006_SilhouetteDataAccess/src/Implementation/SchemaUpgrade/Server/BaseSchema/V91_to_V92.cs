/*
 * Moves a server database from 9.1 to 9.2 by running the embedded BaseSchema V91_to_V92.sql script
 * and then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.1", UpgradedSchemaVersion = "9.2", IsConnect = false)]
	internal class V91_to_V92 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V91_to_V92.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
