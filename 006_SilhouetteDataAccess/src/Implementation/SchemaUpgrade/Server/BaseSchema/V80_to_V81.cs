/*
 * Moves a server database from 8.0 to 8.1 by running the BaseSchema V80_to_V81.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.0", UpgradedSchemaVersion = "8.1", IsConnect = false)]
    internal class V80_to_V81 : DatabaseUpgradeItem
    {		
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V80_to_V81.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V80_to_V81.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
