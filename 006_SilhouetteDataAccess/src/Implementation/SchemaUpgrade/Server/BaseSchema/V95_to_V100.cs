/*
 * Moves a server database from 9.5 to 10.0. A test-data clearing script runs first, then the
 * upgrade throws MobileDataNotSupportedException if MobileDataCheck.HasMobileData returns true.
 * Otherwise MiscDatabaseUpgrades, the BaseSchema V95_to_V100.sql script and V95_V100_Upgrades run
 * in that order before the version is returned.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "9.5", UpgradedSchemaVersion = "10.0", IsConnect = false)]
	internal class V95_to_V100 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V95_to_V100_ClearTestData.sql");
			if (MobileDataCheck.HasMobileData(this))
			{
				throw new MobileDataNotSupportedException();
			}
			MiscDatabaseUpgrades miscDatabaseUpgrades = new MiscDatabaseUpgrades(this);
			miscDatabaseUpgrades.Run();
			this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V95_to_V100.sql");
			V95_V100_Upgrades v95_V100_Upgrades = new V95_V100_Upgrades(this);
			v95_V100_Upgrades.Run();

			return this.GetUpgradedSchemaVersion();
		}
	}
}
