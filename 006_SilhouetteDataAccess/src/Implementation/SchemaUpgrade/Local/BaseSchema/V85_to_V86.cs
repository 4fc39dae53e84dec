/*
 * Upgrades schema 8.5 to 8.6. It first makes sure MetaData.modSyncState has a default, then runs
 * the base and standalone scripts, then runs V85_V86_Upgrades. Because the default check comes
 * first, both scripts and the helper see a column that already has a default.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "8.5", UpgradedSchemaVersion = "8.6", IsConnect = true)]
    internal class V85_to_V86 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            //Any MetaData fields that were added on the server (eg SSCaseHouseKeeper) will not have this default so set it.
            string selectSqlDefaultConstraintExists =
                @"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE (TABLE_NAME = 'MetaData') AND (COLUMN_NAME = 'modSyncState') AND (COLUMN_HASDEFAULT = 1)";

            // A null or empty result means the column has no default, and only then is a default
            // of 2 set. A column that already has a default keeps it.
            object[][] result = ExecuteQuery(selectSqlDefaultConstraintExists);

            if (result == null || result.Length == 0)
            {
                string alterTableSetModSyncStateDefaultToCreated = @"ALTER TABLE MetaData ALTER COLUMN modSyncState SET DEFAULT 2";
                ExecuteNonQuery(alterTableSetModSyncStateDefaultToCreated);
            }

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V85_to_V86.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V85_to_V86.sql");

            V85_V86_Upgrades upgrade = new V85_V86_Upgrades(this);
            upgrade.Run();

            return GetUpgradedSchemaVersion();
        }
    }
}
