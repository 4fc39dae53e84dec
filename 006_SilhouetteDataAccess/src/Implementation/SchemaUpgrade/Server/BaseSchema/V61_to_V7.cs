/*
 * Moves a server database from 6.1 to 7.0 by running the BaseSchema V61_to_V7.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "6.1", UpgradedSchemaVersion = "7.0", IsConnect = false)]
    internal class V61_to_V7 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V61_to_V7.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V61_to_V7.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
