/*
 * Moves a server database from 8.1 to 8.2 by running the BaseSchema V81_to_V82.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.1", UpgradedSchemaVersion = "8.2", IsConnect = false)]
    internal class V81_to_V82 : DatabaseUpgradeItem
    {		
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V81_to_V82.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V81_to_V82.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
