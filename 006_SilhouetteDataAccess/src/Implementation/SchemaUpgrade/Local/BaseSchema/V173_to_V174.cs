/*
 * Moves schema 17.3 to 17.4 through V173_V174_Upgrades. That helper does the upgrade run and also
 * answers the missing-precondition check for this item.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.Local;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.3", UpgradedSchemaVersion = "17.4", IsConnect = true)]
    internal class V173_to_V174 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            new V173_V174_Upgrades(this).Run();

            return GetUpgradedSchemaVersion();
        }

        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // A new helper is built here instead of reusing the one from OnUpgrade, so no helper
            // state is shared between the two calls.
            return new V173_V174_Upgrades(this).OnMissingUpgradePrecondition();
        }
    }
}
