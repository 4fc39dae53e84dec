/*
 * Moves a server database from 7.5 to 8.0 by running the BaseSchema V75_to_V80.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.5", UpgradedSchemaVersion = "8.0", IsConnect = false)]
	internal class V75_to_V80 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V75_to_V80.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V75_to_V80.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
