/*
 * Moves a server database from 6.0 to 6.1 by running the BaseSchema V60_to_V61.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "6.0", UpgradedSchemaVersion = "6.1")]
    internal class V60_to_V61 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V60_to_V61.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V60_to_V61.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
