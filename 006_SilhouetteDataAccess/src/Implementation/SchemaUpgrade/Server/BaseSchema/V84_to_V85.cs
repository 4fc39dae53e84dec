/*
 * Moves a server database from 8.4 to 8.5 by running the BaseSchema V84_to_V85.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.4", UpgradedSchemaVersion = "8.5", IsConnect = false)]
    internal class V84_to_V85 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V84_to_V85.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V84_to_V85.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
