/*
 * Defines the chain of database schema upgrade steps from version 8.6 to 10.0. Each class carries
 * an attribute naming its source and target version, and each target is the next class's source.
 * Every OnUpgrade runs embedded SQL script resources, helper upgrade objects that are given this
 * item for database access, or both. It then returns GetUpgradedSchemaVersion(). Database work
 * goes through the inherited ExecuteScriptResource, ExecuteQuery and ExecuteNonQuery members.
 */
using System;
using Silhouette.Common;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.6", UpgradedSchemaVersion = "9.0", IsConnect = true)]
    internal class V86_to_V90 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // The base schema script runs before the data script that comes after it.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V86_to_V90.sql");

            // database data
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V86_to_V90.sql");

            // Moves each staff user's time zone from staffusertimezone into staffuser.timezoneid,
            // one user at a time.
            object[][] users = ExecuteQuery("select id from staffuser");
            foreach (object[] r in users)
            {
                // The user id comes from the first column of each row and is cast to Guid.
                object[][] ids = ExecuteQuery(StringUtil.FormatWith("select timezoneid from staffusertimezone where staffuserfk = '{0}'", (Guid)r[0]).ToString());
                // The column is updated only when the user has exactly one time zone row. With
                // zero or several rows, staffuser.timezoneid is not touched.
                if (ids.Length == 1)
                    ExecuteQuery(StringUtil.FormatWith("update staffuser set timezoneid = '{0}' where id = '{1}'",
                        ((string)ids[0][0]).Replace("'", "''"), (Guid)r[0]).ToString());
            }
            // The old table is dropped only after the copy loop, since the loop reads from it.
            ExecuteNonQuery("drop table staffusertimezone");

            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.0", UpgradedSchemaVersion = "9.1", IsConnect = true)]
    class V90_to_V91 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // The work for this step is done entirely by the helper object, which is given this
            // item.
            RulerWithoutBoundaryUpgrade withoutBoundaryUpgrade = new RulerWithoutBoundaryUpgrade(this);
            withoutBoundaryUpgrade.Run();
            
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.1", UpgradedSchemaVersion = "9.2", IsConnect = true)]
    class V91_to_V92 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V91_to_V92.sql");

            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.2", UpgradedSchemaVersion = "9.3", IsConnect = true)]
    class V92_to_V93 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V92_to_V93.sql");

            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.3", UpgradedSchemaVersion = "9.4", IsConnect = true)]
    class V93_to_V94 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V93_to_V94.sql");

            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.4", UpgradedSchemaVersion = "9.5", IsConnect = true)]
    class V94_to_V95 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // The helper runs before this step's SQL script.
            V94_V95_Upgrades upgrades = new V94_V95_Upgrades(this);
            upgrades.Run();

            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V94_to_V95.sql");

            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "9.5", UpgradedSchemaVersion = "10.0", IsConnect = true)]
    class V95_to_V100 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // Test data is cleared first, so the mobile data check sees the database as that
            // script left it.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V95_to_V100_ClearTestData.sql");

            if (MobileDataCheck.HasMobileData(this))
            {
                // The exception stops the upgrade here, so none of the later steps run.
                throw new MobileDataNotSupportedException();
            }

            MiscDatabaseUpgrades miscDatabaseUpgrades = new MiscDatabaseUpgrades(this);
            miscDatabaseUpgrades.Run();

            // The order here is the helper, then the script, then a second helper.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V95_to_V100.sql");
            
            V95_V100_Upgrades upgrades = new V95_V100_Upgrades(this);
            upgrades.Run();

            return GetUpgradedSchemaVersion();
        }
    }
}
