/*
 * Upgrades the base schema from 26.0 to 27.0 for both IsConnect values. It runs the data archive
 * table script and then adds an isDataArchive flag to ClinicalExport.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "26.0", UpgradedSchemaVersion = "27.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "26.0", UpgradedSchemaVersion = "27.0", IsConnect = true)]
    internal class V260_to_V270 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            AddDataArchiveTables();
            AddIsDataArchiveToClinicalExportTable();

            return GetUpgradedSchemaVersion();
        }

        private void AddDataArchiveTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V260_to_V270_CreateDataArchiveTables.sql");
        }

        private void AddIsDataArchiveToClinicalExportTable()
        {
            // NOT NULL with DEFAULT 0 marks every existing export as not a data archive.
            ExecuteNonQuery("ALTER TABLE [ClinicalExport] ADD [isDataArchive] bit NOT NULL DEFAULT 0");
        }
    }
}
