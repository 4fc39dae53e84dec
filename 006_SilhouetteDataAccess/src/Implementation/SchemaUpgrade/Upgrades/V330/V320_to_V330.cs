/*
 * Upgrades the schema from 32.0 to 33.0; the two attributes register the same item for IsConnect
 * false and true. OnUpgrade runs thirty private steps in a fixed order and returns the upgraded
 * version. Many steps first check for an existing table, column, index, schema or row, and some
 * run only when IsServer is true, so the server-only reporting, security and client-secret work is
 * skipped otherwise. The plain UPDATE steps are written so that running them again changes
 * nothing, and several steps share the static assessment type and action ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using Silhouette.DataAccess.Framework;
using log4net;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "32.0", UpgradedSchemaVersion = "33.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "32.0", UpgradedSchemaVersion = "33.0", IsConnect = true)]
    class V320_to_V330 : DatabaseUpgradeItem
    {
        /// <summary>
        /// Fixed row ids for specific AssessmentType and AssessmentAction rows; Guid parsing
        /// ignores case, so the mixed casing has no effect.
        /// </summary>
        private static readonly Guid WoundStateAssessmentTypeId = new Guid("ce64fa35-9cc6-4d6a-9a7b-c97761681efc");
        private static readonly Guid OrderAssessmentTypeId = new Guid("25545C68-50EB-4F49-B0CD-D133660A3EF6");
        private static readonly Guid EncounterAssessmentTypeId = new Guid("F69D0BF1-2A9F-4A00-890B-4D5F0AD49A38");
        private static readonly Guid PatientEventsAssessmentActionId = new Guid("839CD6FC-B97C-4FA3-8D86-243F7DFE0E9F");
        /// <summary>
        /// Used both to set this type's rights in SetApplicationRights and as the assessment type
        /// of the inserted patient events action.
        /// </summary>
        public static readonly Guid PatientDetailsAssessmentTypeId = new Guid("0B482D93-8013-4D78-A521-CBC2D8E8DED7");
        
        
        protected override Version OnUpgrade()
        {
            CreateAttributeFileTables();
            AddSignaturePromptSettings();
            CreateAcceptedFileTypesColumn();
            CreateSilhouetteMobileClient();
            CreateProgressNoteTables();
            AddInfoColumnsToAttributeSet();
            AddMedicalCredentialsColumnToStaffUser();
            AddFeatureExtractionJobIdColumnToSurfaceModelImage();
            InsertSearchAutomaticallyConfigurationSettings();
            // Must run before SetApplicationRights: once these three rows carry types 3, 4 and 5,
            // they fall outside that step's type 1 or 2 filter.
            AlignAssessmentTypeTypeEnumValues();
            RemoveQuotesFromWoundStateVariableName();
            UpdateSystemEventTypeToNewValues();
            UpdateAssessmentCreatedOrUpdatedSystemEventTrigger();
            CreateAssessmentSignatureTable();
            InsertSilhouetteMobileConfiguration();
            AddUserListNoteTables();
            InsertProgressNotesConfigurationSettings();
            InsertCustomMessageRequiredForSilhouetteConnectUpgradeConfigurationSettings();
            // Runs after CreateSilhouetteMobileClient, which acts only when the silhouette_mobile
            // client row is missing; this step looks up that row's id.
            UpdateSilhouetteMobileSecret();
            AddCalculatedValueExpression();
            SetApplicationRights();
            InsertAssessmentFilterConfigurationSettings();
            CreatePatientCreatedUpdatedDeletedSystemEventTrigger();
            CreatePatientEventsAssessmentActionRecord();
            CreateReportingTables();
            CreateUpdatedPatientTable();
            UpdateWoundAndWoundStateTriggers();
            // Runs after CreateReportingTables because the GRANT on schema rpt needs that schema
            // to exist.
            CreateReportingSecurityAccess();
            AddIndexesForDashboardCloning();
            RemoveSilhouetteLiteClient();

            return GetUpgradedSchemaVersion();
        }

        private void RemoveSilhouetteLiteClient()
        {
            if (IsServer)
            {
                // Server only; removes the client row by its ClientId and nothing else.
                ExecuteQuery($"DELETE FROM sts.Clients WHERE ClientId = 'silhouette_lite'");
            }
        }

        private void AddIndexesForDashboardCloning()
        {
            if (!IndexExists("IX_Series_WoundFk"))
            {
                // Filtered on isDeleted = 0, so only live Series rows are indexed.
                ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_Series_WoundFk] ON [dbo].[Series] ([woundFk] ASC) WHERE ([isDeleted]=(0))");
            }

            // The single-column patient index is replaced by the composite (patientFk, woundFk)
            // index created next, also limited to non-deleted rows.
            DropIndex("Series", "IX_Series_PatientFk");

            ExecuteQuery("CREATE NONCLUSTERED INDEX [IX_Series_PatientFk_WoundFk] ON [dbo].[Series] ([patientFk] ASC, [woundFk] ASC) WHERE ([isDeleted]=(0))");

            if (!IndexExists("IX_WoundStateAttribute_WoundFk"))
            {
                // This index covers woundStateFk on WoundStateAttribute, again only for rows where
                // isDeleted is 0.
                ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_WoundStateAttribute_WoundFk] ON [dbo].[WoundStateAttribute]([woundStateFk] ASC) WHERE ([isDeleted]=(0))");
            }
        }

        private void CreatePatientEventsAssessmentActionRecord()
        {
            // Counting by the fixed id first keeps a rerun from inserting the action row twice.
            var count = ExecuteScalar<int>(string.Format("SELECT count(*) FROM AssessmentAction WHERE id = '{0}'",
                PatientEventsAssessmentActionId));
            if (count == 0)
            {
                // Links the action to the patient details assessment type through
                // PatientDetailsAssessmentTypeId, with an empty condition and the fixed numeric
                // codes shown.
                ExecuteNonQuery($@"INSERT INTO AssessmentAction (id, actionType, triggerType, name, condition, allUnits, description, assessmentTypeFk, status)" +
                                $@" VALUES ('{PatientEventsAssessmentActionId}', 1, 0, 'PatientEventsAction', '', 0, 'Assessment Action for Patient events','{PatientDetailsAssessmentTypeId}', 2)");
            }
        }

        private void AddSignaturePromptSettings()
        {
            // Each setting goes through AddOrUpdateConfigurationValue, with false passed as its
            // third argument.
            AddOrUpdateConfigurationValue("e-signature.allow-external-users", "false", false);
            AddOrUpdateConfigurationValue("e-signature.info-title", "E-Signature", false);
            AddOrUpdateConfigurationValue("e-signature.info-description", "By clicking confirm you are electronically signing the items below with the equivalent of your signature on paper.", false);
        }
    
    

        private void AddCalculatedValueExpression()
        {
            // Each column is checked on its own, so a database that has only one of them gets the
            // other.
            CreateColumnIfNotExists("AttributeType", "calculatedValueExpression", "nvarchar(512)");
            CreateColumnIfNotExists("AttributeType", "calculatedValueDecimalPlaces", "smallint");
        }

        private void InsertCustomMessageRequiredForSilhouetteConnectUpgradeConfigurationSettings()
        {
            // Both settings are only added on a server database, with the flag defaulting to
            // "false" and the message to an empty string.
            if (!IsServer)
            {
                return;
            }

            string customMessageKey = @"connect.custom-upgrade-message-enabled";
            string customMessageValue = @"connect.custom-upgrade-message";
            AddOrUpdateConfigurationValue(customMessageKey, @"false", false);
            AddOrUpdateConfigurationValue(customMessageValue, string.Empty, false);
        }

        private void UpdateSilhouetteMobileSecret()
        {
            if (!IsServer)
            {
                return;
            }

            int clientId = ExecuteScalar<int>("SELECT id FROM sts.Clients WHERE ClientId = 'silhouette_mobile'");

            // One parameter set serves all three commands below, so the client id and both secret
            // values stay consistent between the delete, the check and the insert.
            var parameters = new Dictionary<string, object>
            {
                {"@ClientId", clientId},
                {"@OldSecret", "<OLD_CLIENT_SECRET_HASH>"},
                {"@NewSecret", "<NEW_CLIENT_SECRET_HASH>"}
            };

            // The old secret row is removed first, and the insert happens only when no row with
            // the new value exists, so a rerun adds no second row.
            ExecuteNonQuery("DELETE FROM sts.ClientSecrets WHERE ClientId = @ClientId AND Value = @OldSecret", parameters);
            int existing = ExecuteScalar<int>("SELECT COUNT(*) FROM sts.ClientSecrets WHERE ClientId = @ClientId AND Value = @NewSecret", parameters);
            if (existing == 0)
            {
                ExecuteNonQuery("INSERT INTO sts.ClientSecrets (Description, Value, Type, ClientId, Created) VALUES ('SilhouetteMobile Secret', @NewSecret, 'SharedSecret', @ClientId, GETUTCDATE())", parameters);
            }
        }

        private void CreateReportingTables()
        {
            if (!IsServer)
            {
                return;
            }

            // Creates the rpt schema if it is absent; the script then runs only when rpt.Patient
            // is missing, so that one table decides whether the whole reporting script runs.
            if (!SchemaExists("rpt"))
            {
                CreateSchema("rpt");
            }
            if (!TableExists("Patient", "rpt"))
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330-reporting-schema.sql");
            }
        }

        private void CreateUpdatedPatientTable()
        {
            // Not gated on IsServer, unlike the reporting tables, so this table is created on any
            // database that lacks it.
            if (!TableExists("UpdatedPatient", "dbo"))
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330-updated-patient-table.sql");
            }
        }


        private void CreateReportingSecurityAccess()
        {
            if (!IsServer)
            {
                return;
            }

            // Schema, tables and function are each checked on their own, so a partial earlier run
            // only has its missing pieces added.
            if (!SchemaExists("security"))
            {
                CreateSchema("security");
            }

            if (!TableExists("PatientAccess", "security"))
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330-reporting-schema-security-tables.sql");
            }

            if (!FunctionExists("tvf_unitAccess", "security"))
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330-reporting-schema-fn-unit-access.sql");
            }

            // DATABASE_PRINCIPAL_ID returns NULL for an unknown name, so the role is created, and
            // given SELECT on schema rpt, only when no rpt_reader principal exists.
            if (!ExecuteScalar<int?>("SELECT DATABASE_PRINCIPAL_ID('rpt_reader')").HasValue)
            {
                ExecuteNonQuery("CREATE ROLE rpt_reader AUTHORIZATION dbo");
                ExecuteNonQuery("GRANT SELECT ON SCHEMA :: rpt TO rpt_reader");
            }
        }
        private void UpdateWoundAndWoundStateTriggers()
        {
            // Runs unconditionally on every execution of this upgrade, with no existence check in
            // this method.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_UpdateWoundAndWoundStateTriggers.sql");
        }
        
        private void CreateAttributeFileTables()
        {
            if (!TableExists("AttributeFile", "dbo"))
            {
                ExecuteScriptResource(
                    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_FileStorage.sql");
            }
        }

        private void AddUserListNoteTables()
        {
            if (!TableExists("PatientAttributeUserList", "dbo"))
            {
                ExecuteScriptResource(
                    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.UserListNote.sql");
            }
        }

        private void CreateProgressNoteTables()
        {
            if (!TableExists("ProgressNote", "dbo"))
            {
                ExecuteScriptResource(
                    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_ProgressNote.sql");
            }
        }

        private void AddInfoColumnsToAttributeSet()
        {
            // If either column already exists, neither is created, so a table holding only one of
            // the two is left as it is.
            if (ColumnExists("AttributeSet", "viewerInfo", "dbo") ||
                ColumnExists("AttributeSet", "editorInfo", "dbo"))
            {
                return;
            }

            CreateColumn("AttributeSet", "viewerInfo", "nvarchar(500)");
            CreateColumn("AttributeSet", "editorInfo", "nvarchar(500)");
        }

        private void CreateSilhouetteMobileClient()
        {
            if (!IsServer)
            {
                return;
            }

            // The client script runs only when no silhouette_mobile row exists in sts.Clients.
            int count = ExecuteScalar<int>(
                "select count(*) from [sts].Clients where ClientId = 'silhouette_mobile'");
            if (count == 0)
            {
                ExecuteScriptResource(
                    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_SilhouetteMobileClient.sql");
            }
        }

        private void AddMedicalCredentialsColumnToStaffUser()
        {
            bool exists =
                ColumnExists("StaffUser", "medicalCredentials", "dbo");
            if (!exists)
            {
                CreateColumn("StaffUser", "medicalCredentials", "nvarchar(128)");
            }
        }

        private void SetApplicationRights()
        {
            // Adds bit 8 to types 1 and 2 that already have bit 1: rights 5 (1+4) become 13,
            // rights 4 stay 4, and rerunning leaves 13 as 13.
            ExecuteNonQuery(
                "update AssessmentType set applicationRights |= 8 where (applicationRights & 1) = 1 and (type = 1 or type = 2)");
            
            // Overwrites the patient details type's rights with 15, which is bits 1, 2, 4 and 8
            // together.
            ExecuteNonQuery($"update AssessmentType set applicationRights = 15 where id = '{PatientDetailsAssessmentTypeId}'");
        }

        private void AddFeatureExtractionJobIdColumnToSurfaceModelImage()
        {
            bool exists =
                ColumnExists("SurfaceModelImage", "featureExtractionJobId", "dbo");
            if (!exists)
            {
                CreateColumn("SurfaceModelImage", "featureExtractionJobId", "nvarchar(50)");
            }
        }

        private void UpdateSystemEventTypeToNewValues()
        {
            // Codes 3, 4 and 5 become 1100, 1101 and 1102 in both SystemEvent and
            // IntegrationEvent; the new codes never match an old one, so statement order and
            // reruns do not matter.
            ExecuteNonQuery("update SystemEvent set eventType=1100 where eventType=3");
            ExecuteNonQuery("update SystemEvent set eventType=1101 where eventType=4");
            ExecuteNonQuery("update SystemEvent set eventType=1102 where eventType=5");
            ExecuteNonQuery("update IntegrationEvent set eventType=1100 where eventType=3");
            ExecuteNonQuery("update IntegrationEvent set eventType=1101 where eventType=4");
            ExecuteNonQuery("update IntegrationEvent set eventType=1102 where eventType=5");
        }

        private void UpdateAssessmentCreatedOrUpdatedSystemEventTrigger()
        {
            if (IsServer)
            {
                ExecuteScriptResource(
                    $"Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_UpdateSeriesCreatedOrUpdatedSystemEvent.sql");
            }
        }

        private void AlignAssessmentTypeTypeEnumValues()
        {
            // Each statement sets the type of one fixed row by id; rows that are missing are
            // simply not updated.
            ExecuteNonQuery($"update AssessmentType set type = 3 where id='{WoundStateAssessmentTypeId}'");
            ExecuteNonQuery(
                $"update AssessmentType set type = 4 where id='{OrderAssessmentTypeId}'");
            ExecuteNonQuery(
                $"update AssessmentType set type = 5 where id='{EncounterAssessmentTypeId}'");
        }

        private void InsertSearchAutomaticallyConfigurationSettings()
        {
            int count =
                ExecuteScalar<int>(
                    "SELECT count(*) FROM Configuration WHERE name = 'search-automatically.enabled'");
            if (count == 0)
            {
                // Inserted directly with syncAllowed 1 rather than through
                // AddOrUpdateConfigurationValue, and only when the name is absent, so an existing
                // value is kept.
                ExecuteNonQuery(
                    "INSERT INTO Configuration (name, value, syncAllowed) VALUES ('search-automatically.enabled', 'false', 1)");
            }
        }

        private void RemoveQuotesFromWoundStateVariableName()
        {
            // In SQL '''wound_state''' is the text 'wound_state' with its quotes, so x =
            // 'wound_state' becomes x = wound_state; rows already changed no longer match the LIKE
            // filter.
            ExecuteNonQuery(@"UPDATE AttributeType
                             SET    visibilityExpression = REPLACE(visibilityExpression, '''wound_state''', 'wound_state')
                             FROM   AttributeType
                             WHERE  visibilityExpression like '%''wound_state''%'");
        }

        private void CreateAssessmentSignatureTable()
        {
            if (!TableExists("AssessmentSignature", "dbo"))
            {
                ExecuteNonQuery(@"CREATE TABLE AssessmentSignature(
                                id uniqueidentifier NOT NULL,
                                seriesFk uniqueidentifier NOT NULL,
                                staffUserFk uniqueidentifier NOT NULL,
                                fullName nvarchar(256) NOT NULL,
                                medicalCredentials nvarchar(128) NULL,
                                signedDate datetime NOT NULL,
                                modSyncState int NOT NULL,
                                serverChangeDate datetime NOT NULL,
                                isDeleted bit NOT NULL);");
                // The primary key, defaults and foreign keys to Series and StaffUser are added as
                // separate statements after the bare table, all within the same existence check.
                ExecuteNonQuery("ALTER TABLE AssessmentSignature ADD CONSTRAINT PK_AssessmentSignature PRIMARY KEY (id)");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature ADD CONSTRAINT DF_AssessmentSignature_id DEFAULT newid() FOR id");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature ADD CONSTRAINT DF_AssessmentSignature_modSyncState DEFAULT (2) FOR modSyncState");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature ADD CONSTRAINT DF_AssessmentSignature_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature ADD CONSTRAINT DF_AssessmentSignature_isDeleted DEFAULT (0) FOR isDeleted");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature WITH CHECK ADD CONSTRAINT FK_AssessmentSignature_Series FOREIGN KEY(seriesFk) REFERENCES Series (id)");
                ExecuteNonQuery("ALTER TABLE AssessmentSignature WITH CHECK ADD CONSTRAINT FK_AssessmentSignature_StaffUser FOREIGN KEY(staffUserFk) REFERENCES StaffUser (id)");
                // The filtered unique index allows at most one non-deleted signature per series,
                // while deleted rows may repeat.
                ExecuteNonQuery("CREATE UNIQUE INDEX UX_AssessmentSignature_SeriesFk ON AssessmentSignature(seriesFk) WHERE isDeleted = 0");
            }
        }

        private void InsertSilhouetteMobileConfiguration()
        {
            // Values are stored as strings; each key is added or updated through the same helper
            // with false as its third argument.
            List<(string, string)> configurationSettingsList = new List<(string, string)>
            {
                ("silhouette-mobile.2d.upload-image-resize-max-pixel-count", "8000000"),
                ("silhouette-mobile.upload-reference-image-resize-max-pixel-count", "8000000"),
                ("silhouette-mobile.fiducial-detection.limit-us-min", "0.0124"),
                ("silhouette-mobile.fiducial-detection.limit-us-max", "0.2356"),
                ("silhouette-mobile.2d.upload-jpeg-quality", "90"),
            };
            foreach (var item in configurationSettingsList)
            {
                var (key, value) = item;
                AddOrUpdateConfigurationValue(key, value, false);
            }
        }

        private void CreateAcceptedFileTypesColumn()
        {
            // Added only when missing, as a nullable int column.
            if (!ColumnExists("AttributeType", "acceptedFileTypes", "dbo"))
            {
                CreateColumn("AttributeType", "acceptedFileTypes", "int");
            }
        }

        private void InsertProgressNotesConfigurationSettings()
        {
            // Adds the progress notes flag with the value "false", using the same helper and flag
            // as the other settings.
            AddOrUpdateConfigurationValue("progress-notes.enabled", "false", false);
        }

        private void InsertAssessmentFilterConfigurationSettings()
        {
            // Adds the assessment filter setting with an empty string as its value.
            AddOrUpdateConfigurationValue("assessment.filter", string.Empty, false);
        }

        private void CreatePatientCreatedUpdatedDeletedSystemEventTrigger()
        {
            // Server only; the trigger script runs on every execution of this upgrade on a server,
            // with no existence check in this method.
            if (IsServer)
            {
                ExecuteScriptResource(
                    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V330.V320_to_V330_CreatePatientCreatedUpdatedDeletedSystemEvent.sql");
            }
        }
    }
}
