/*
 * Moves a server database from 7.0 to 7.1 by running the BaseSchema V70_to_V71.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "7.0", UpgradedSchemaVersion = "7.1", IsConnect = false)]
	internal class V70_to_V71 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V70_to_V71.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V70_to_V71.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
