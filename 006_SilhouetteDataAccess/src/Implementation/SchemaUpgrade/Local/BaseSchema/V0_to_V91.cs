/*
 * Moves a local database from schema 0.0 straight to 9.1 by running two embedded scripts, first
 * the BaseSchema one and then the StandaloneData one, and returns the result of
 * GetUpgradedSchemaVersion.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "0.0", UpgradedSchemaVersion = "9.1", IsConnect = true)]
	internal class V0_to_V91 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V0_to_V91.sql");
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V0_to_V91.sql");
			return this.GetUpgradedSchemaVersion();
		}
	}
}
