/*
 * Moves a database from schema 17.2 to 17.3 by running the work held in V172_V173_Upgrades, then
 * returns the upgraded schema version to the caller.
 */
using System;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.2", UpgradedSchemaVersion = "17.3", IsConnect = true)]
    internal class V172_to_V173 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            new V172_V173_Upgrades(this).Run();

            return GetUpgradedSchemaVersion();
        }
    }
}
