/*
 * Upgrades a database from schema version 35.0 to 36.0, and is registered once with IsConnect
 * false and once with IsConnect true. OnUpgrade runs six steps in a fixed order and returns the
 * version supplied by GetUpgradedSchemaVersion. Several steps check for an existing index or
 * column first, so those parts are skipped when they are already present. The lookup tables are
 * created before AttributeType gains its foreign key to LookupType.
 */
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V360
{
  [DatabaseUpgradeItem(OriginalSchemaVersion = "35.0", UpgradedSchemaVersion = "36.0", IsConnect = false)]
  [DatabaseUpgradeItem(OriginalSchemaVersion = "35.0", UpgradedSchemaVersion = "36.0", IsConnect = true)]
  internal class V350_to_V360 : DatabaseUpgradeItem
  {
    protected override Version OnUpgrade()
    {
      CreateIndexesOnStaffUserPatientShortlistPin();
      AddImageReplicationConfiguration();
      AddSourceImageFkColumnToImageCaptureTable();
      // Must run before AddLookupTypeToAttributeType, whose foreign key references dbo.LookupType.
      CreateLookupTables();
      AddLookupTypeToAttributeType();
      RemoveNotNullableConstraintFromReportingMeasurementTableWoundFkColumn();

      return GetUpgradedSchemaVersion();
    }

    /// <summary>A lookup type and an attribute type are associated with each other if the value of an attribute type would be expected to match
    /// a lookup type.</summary>
    private void AddLookupTypeToAttributeType()
    {
      var columnName = "lookupTypeFk";
      var tableName = "AttributeType";
      // The column, its foreign key and its index are added together inside this one check, so an
      // existing column means none of the three is attempted.
      if (!ColumnExists(tableName, columnName, "dbo"))
      {
        CreateColumn(tableName, columnName, "uniqueIdentifier", false, null, "dbo");
        ExecuteNonQuery("ALTER TABLE [dbo].[" + tableName + "] WITH CHECK ADD CONSTRAINT [FK_AttributeType_LookupType] FOREIGN KEY([" + columnName + "]) REFERENCES [dbo].[LookupType] ([id])");
        ExecuteNonQuery(string.Format("CREATE NONCLUSTERED INDEX [IX_AttributeType_lookupTypeFk] ON [dbo].[{0}]([{1}] ASC) WITH (FILLFACTOR = {2})", tableName, columnName, 80));
      }
    }

    private void CreateIndexesOnStaffUserPatientShortlistPin()
    {
      // Each index is checked and created on its own; both are filtered to rows with isDeleted = 0
      // and use a fill factor of 80.
      if (!IndexExists("IX_StaffUserPatientShortlistPin_staffUserFk"))
      {
        ExecuteNonQuery(string.Format("CREATE NONCLUSTERED INDEX [IX_StaffUserPatientShortlistPin_staffUserFk] ON [dbo].[StaffUserPatientShortlistPin]([staffUserFk] ASC) WHERE ([isDeleted]=(0)) WITH (FILLFACTOR = {0})", 80));
      }
      if (!IndexExists("IX_StaffUserPatientShortlistPin_patientFk"))
      {
        ExecuteNonQuery(string.Format("CREATE NONCLUSTERED INDEX [IX_StaffUserPatientShortlistPin_patientFk] ON [dbo].[StaffUserPatientShortlistPin]([patientFk] ASC) WHERE ([isDeleted]=(0)) WITH (FILLFACTOR = {0})", 80));
      }
    }

    private void AddImageReplicationConfiguration()
    {
      AddOrUpdateConfigurationValue("image-replication.enabled", "false", syncAllowed: true);
    }

    private void AddSourceImageFkColumnToImageCaptureTable()
    {
      CreateColumnIfNotExists("ImageCapture", "sourceImageCaptureFk", "uniqueidentifier", false, null, "dbo");
    }

    private void CreateLookupTables()
    {
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V360.V350_to_V360_CreateLookupTables.sql");
    }

    private void RemoveNotNullableConstraintFromReportingMeasurementTableWoundFkColumn()
    {
      // Only the column in the rpt schema is altered, and only when IsServer is true; other
      // installs skip this step.
      if (!IsServer)
      {
        return;
      }

      AlterColumn("Measurement", "woundFk", "uniqueidentifier", false, "rpt");
    }
  }
}
