/*
 * Moves a server database from 8.6 to 9.0 by running the BaseSchema V86_to_V90.sql script and then
 * the StandaloneData one, returning GetUpgradedSchemaVersion's result afterwards.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "8.6", UpgradedSchemaVersion = "9.0", IsConnect = false)]
	internal class V86_to_V90 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V86_to_V90.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V86_to_V90.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
