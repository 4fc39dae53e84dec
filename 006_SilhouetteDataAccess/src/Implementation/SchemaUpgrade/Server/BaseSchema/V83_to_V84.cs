/*
 * Moves a server database from 8.3 to 8.4 by running the BaseSchema V83_to_V84.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.3", UpgradedSchemaVersion = "8.4", IsConnect = false)]
    internal class V83_to_V84 : DatabaseUpgradeItem
    {		
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V83_to_V84.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V83_to_V84.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
