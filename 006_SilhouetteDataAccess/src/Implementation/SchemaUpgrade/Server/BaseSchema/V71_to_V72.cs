/*
 * Moves a server database from 7.1 to 7.2 by running the BaseSchema V71_to_V72.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.1", UpgradedSchemaVersion = "7.2", IsConnect = false)]
	internal class V71_to_V72 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V71_to_V72.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V71_to_V72.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
