/*
 * Moves a server database from 7.2 to 7.3 by running the BaseSchema V72_to_V73.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.2", UpgradedSchemaVersion = "7.3", IsConnect = false)]
	internal class V72_to_V73 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V72_to_V73.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V72_to_V73.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
