/*
 * Moves a server database from 3.0 to 4.0 by running the embedded V3_to_V4.sql script and then
 * returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "3.0", UpgradedSchemaVersion = "4.0", IsConnect = false)]
	internal class V3_to_V4 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V3_to_V4.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
