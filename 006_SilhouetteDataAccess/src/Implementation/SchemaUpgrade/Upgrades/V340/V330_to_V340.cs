/*
 * Moves a database schema from version 33.0 to 34.0 for both connect and non-connect databases,
 * because the class carries one attribute for each. OnUpgrade calls a fixed series of private
 * steps that change columns, rows, indexes or configuration values through the DatabaseUpgradeItem
 * helpers, then reports the new version from GetUpgradedSchemaVersion. Most steps first check for
 * an existing table, column, index or row, so running them again makes no further change. A few
 * updates run unconditionally. Two steps run only for the standalone upgrade type, and one runs
 * only when IsServer is set.
 */
using System;
using System.Transactions;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V340
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "33.0", UpgradedSchemaVersion = "34.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "33.0", UpgradedSchemaVersion = "34.0", IsConnect = true)]
    internal class V330_to_V340 : DatabaseUpgradeItem
    {
        /// <summary>
        /// Fixed id of the assessment action row that
        /// CreateProgressNoteEventsAssessmentActionRecord both counts and inserts, so the existence
        /// check and the insert always refer to the same row.
        /// </summary>
        private static readonly Guid ProgressNoteAssessmentActionId = new Guid("A23BF163-A3C5-4ACC-A26A-9394535AB5E8");

        protected override Version OnUpgrade()
        {
            IncreaseExpressionColumnSize();
            EnsureFileAttributeTypesAreNotMarkedPersistent();
            AddAddressToUnitTable();
            UpdateValueColumnOfReportingNoteTableToMaxLength();
            UpdateSystemEventTypeToNewValues();
            AddModSyncStateToStaffUserSettings();
            AddColumnToAssessmentTypeTable();
            InsertAutoBoundaryDetectionMethodConfigurationSettings();
            // These two steps run only for the standalone upgrade type, and their order matters:
            // assessmentTypeFk is altered first, then the inserted action row writes null into
            // that column.
            if(UpgradeType == DatabaseUpgraderType.SilhouetteConnectStandalone)
            {
                UpdateAssessmentTypeColumnNullable();
                CreateProgressNoteEventsAssessmentActionRecord();
            }
            UpdateCoordinatesForNonLeafAnatomicalSites();
            AddDisplayTextToAnatomyTable();
            InsertCopyAssessmentNotesConfigurationSettings();
            UpdateOutlineDetectionLogTable();
            IndexDevicePatientTable();

            return GetUpgradedSchemaVersion();
        }

        private void IndexDevicePatientTable()
        {
            // The existence check lets this step run again without error; the 34.0 to 35.0 upgrade
            // later drops DevicePatient altogether.
            if (!IndexExists("IDX_DevicePatient_DeviceFk"))
            {
                ExecuteNonQuery("create nonclustered index [IDX_DevicePatient_DeviceFk] on [dbo].[DevicePatient]([deviceFk] ASC)");
            }
        }

        private void UpdateOutlineDetectionLogTable()
        {
            // The alter of regionOfInterest runs on every pass, while boundaryDetectionMethod is
            // added only when missing, with default value 1.
            AlterColumn("OutlineDetectionLog", "regionOfInterest", "varbinary(MAX)", false);
            CreateColumnIfNotExists("OutlineDetectionLog", "boundaryDetectionMethod", "smallint", true, "1");
        }

        private void UpdateAssessmentTypeColumnNullable()
        {
            if(!TableExists("AssessmentAction"))
            {
                return;
            }
            
            AlterColumn("AssessmentAction", "assessmentTypeFk", "uniqueidentifier", false);
        }

        private void AddModSyncStateToStaffUserSettings()
        {
            if (!ColumnExists("StaffUserSettings", "modSyncState"))
            {
                CreateColumn("StaffUserSettings", "modSyncState", "int", true, "1");
            }
        }

        private void IncreaseExpressionColumnSize()
        {
            if(!TableExists("AttributeType"))
            {
                return;
            }
            
            AlterColumn("AttributeType", "calculatedValueExpression", "nvarchar(2048)", false);
            AlterColumn("AttributeType", "visibilityExpression","nvarchar(2048)", false);
        }

        private void EnsureFileAttributeTypesAreNotMarkedPersistent()
        {
            // Touches every row with dataType 1 and stamps serverChangeDate with the current UTC
            // time, so a rerun moves the date again even when isPersistent was already 0.
            ExecuteNonQuery("UPDATE dbo.AttributeType SET isPersistent = 0, serverChangeDate = GETUTCDATE() WHERE dataType = 1");
        }

        private void CreateProgressNoteEventsAssessmentActionRecord()
        {
            // Counting rows by the fixed id limits the insert to once: a count of 0 inserts the
            // row, and any other count skips it.
            var numberOfProgressNoteActions = ExecuteScalar<int>($"SELECT count(*) FROM AssessmentAction WHERE id = '{ProgressNoteAssessmentActionId}'");

            if (numberOfProgressNoteActions == 0)
            {
                ExecuteNonQuery("INSERT INTO AssessmentAction (id, actionType, triggerType, name, condition, allUnits, description, assessmentTypeFk, status)" +
                                $" VALUES ('{ProgressNoteAssessmentActionId}', 1, 0, 'ProgressNoteEventsAction', '', 0, 'Assessment Action for Progress Note events', null, 2)");
            }
        }

        private void AddAddressToUnitTable()
        {
            CreateColumnIfNotExists("Unit", "address", "nvarchar(128)", false);
        }

        private void UpdateValueColumnOfReportingNoteTableToMaxLength()
        {
            // The reporting table rpt.Note is altered only on a server database; any other
            // database returns unchanged.
            if(!IsServer)
            {
                return;
            }
            
            ExecuteNonQuery("ALTER TABLE rpt.Note ALTER COLUMN [value] NVARCHAR(MAX) NOT NULL");
        }

        private void UpdateCoordinatesForNonLeafAnatomicalSites()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V340.V330_to_V340_AnatomyNonLeafElementCoordinates.sql");
        }

        private void AddDisplayTextToAnatomyTable()
        {
            // The data script runs only in the pass that creates the column, so existing
            // displayText values are not rewritten on a rerun; the column default is an empty
            // string.
            if (!ColumnExists("Anatomy", "displayText"))
            {
                CreateColumn("Anatomy", "displayText", "nvarchar(128)", true, "''");
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V340.V330_to_V340_AnatomyDisplayText.sql");
            }
        }

        private void UpdateSystemEventTypeToNewValues()
        {
            // Each old code maps to a new one: 1100 to 32768, 1101 to 65536 and 1102 to 131072,
            // which are 2^15, 2^16 and 2^17. The same three updates are applied to SystemEvent and
            // IntegrationEvent so both tables end up with the same codes.
            ExecuteNonQuery($"update SystemEvent set eventType=32768 where eventType=1100");
            ExecuteNonQuery($"update SystemEvent set eventType=65536 where eventType=1101");
            ExecuteNonQuery($"update SystemEvent set eventType=131072 where eventType=1102");

            ExecuteNonQuery($"update IntegrationEvent set eventType=32768 where eventType=1100");
            ExecuteNonQuery($"update IntegrationEvent set eventType=65536 where eventType=1101");
            ExecuteNonQuery($"update IntegrationEvent set eventType=131072 where eventType=1102");
        }

        private void AddColumnToAssessmentTypeTable()
        {
            CreateColumnIfNotExists("AssessmentType", "canIncludeInProgressNote", "bit", true, "0");
            // The column is created with default 0, then set to 1 for assessment types 0, 1 and 2.
            // This update runs on every pass, so it also resets those types to 1 if they had been
            // changed.
            ExecuteNonQuery("UPDATE dbo.AssessmentType SET canIncludeInProgressNote = 1 WHERE TYPE IN (0, 1, 2)");
        }

        private void InsertAutoBoundaryDetectionMethodConfigurationSettings()
        {
            AddOrUpdateConfigurationValue("automatic-boundary-detection.method", "Argon", true);
        }
        
        private void InsertCopyAssessmentNotesConfigurationSettings()
        {
            AddOrUpdateConfigurationValue("copy-assessment-notes.enabled", "false", true);
        }
    }
}
