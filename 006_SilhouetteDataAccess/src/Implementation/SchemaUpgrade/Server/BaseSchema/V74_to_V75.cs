/*
 * Moves a server database from 7.4 to 7.5 by running only the StandaloneData V74_to_V75.sql
 * script, with no BaseSchema script, then returning GetUpgradedSchemaVersion's result.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.4", UpgradedSchemaVersion = "7.5", IsConnect = false)]
	internal class V74_to_V75 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V74_to_V75.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
