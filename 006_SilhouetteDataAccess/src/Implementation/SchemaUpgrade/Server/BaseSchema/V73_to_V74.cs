/*
 * Moves a server database from 7.3 to 7.4 by running the BaseSchema V73_to_V74.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.3", UpgradedSchemaVersion = "7.4", IsConnect = false)]
	internal class V73_to_V74 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V73_to_V74.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V73_to_V74.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
