/*
 * Moves a server database from 9.4 to 9.5. Unlike most steps, the C# step V94_V95_Upgrades runs
 * first and the V94_to_V95.sql script runs after it, then GetUpgradedSchemaVersion's result is
 * returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.4", UpgradedSchemaVersion = "9.5", IsConnect = false)]
	internal class V94_to_V95 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			new V94_V95_Upgrades(this).Run();
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V94_to_V95.sql");

			return this.GetUpgradedSchemaVersion();
		}
	}
}
