/*
 * Moves a server database from 5.0 to 6.0 by running the embedded V5_to_V6.sql script and then
 * returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "5.0", UpgradedSchemaVersion = "6.0", IsConnect = false)]
    internal class V5_to_V6 : DatabaseUpgradeItem
    {
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V5_to_V6.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
