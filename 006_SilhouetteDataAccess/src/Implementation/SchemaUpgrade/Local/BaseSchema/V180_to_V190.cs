/*
 * Moves schema 18.0 to 19.0 through V180_V190_Upgrades. That helper does both the upgrade run and
 * the missing-precondition answer.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.Local;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "18.0", UpgradedSchemaVersion = "19.0", IsConnect = true)]
    internal class V180_to_V190 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            new V180_V190_Upgrades(this).Run();

            return GetUpgradedSchemaVersion();
        }

        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // Delegates to the helper's MissingUpgradePrecondition method on a new helper
            // instance, separate from the one OnUpgrade uses.
            return new V180_V190_Upgrades(this).MissingUpgradePrecondition();
        }
    }
}
