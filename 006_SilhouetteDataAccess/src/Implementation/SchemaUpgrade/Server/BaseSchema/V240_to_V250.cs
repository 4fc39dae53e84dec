/*
 * Upgrades the base schema from 24.0 to 25.0, and the two attributes register the same step for
 * both IsConnect values. OnUpgrade runs the private steps one after another and then returns the
 * upgraded version. Each step either sends inline SQL through ExecuteNonQuery or runs an embedded
 * SQL script through ExecuteScriptResource. Some steps depend on the order: the email subject
 * column is added before the welcome templates that fill it are inserted. The unique email index
 * is created last, and that step stops the upgrade with an exception if active staff users share
 * an email address.
 */
using System;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "24.0", UpgradedSchemaVersion = "25.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "24.0", UpgradedSchemaVersion = "25.0", IsConnect = true)]
    internal class V240_to_V250 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            CreateWoundBaselineDate();
            UpgradeAttributeTypePersistency();
            CreateAreaReductionCalculationProcedures();
            CreateGetBaselineInformationFunction();
            CreateStaffUserPatientTable();
            AddIsAreaReductionVisibleColumn();
            AddImageSdrSupport();
            UpdateDeletePatientStoredProcedure();
            UpdateMergePatientStoredProcedure();
            AddTypeToStaffGroupTable();
            // This must run before InsertHomeAndClinicalUserEmailTemplates, because those inserts
            // write the [subject] column that this step adds.
            MoveEmailSubjectColumn();
            InsertHomeAndClinicalUserEmailTemplates();
            AddLastQueuedWelcomeEmailColumnToStaffUser();
            AddTypeColumnToEmail();
            AddAccessCodeColumnToPatient();
            AddUniqueIndexToStaffUserEmailColumn();

            return GetUpgradedSchemaVersion();
        }

        private void UpdateDeletePatientStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_UpdateDeletePatientStoredProcedure.sql");
        }

        private void UpdateMergePatientStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_UpdateMergePatientsStoredProcedure.sql");
        }

        private void AddTypeToStaffGroupTable()
        {
            ExecuteNonQuery("ALTER TABLE [StaffGroup] ADD [type] smallint not null default 0");
        }

        /// <summary>
        /// The columns are added as nullable, filled, and then made NOT NULL. SQL Server rejects
        /// the NOT NULL change if any row still holds NULL, so on an existing database the copy
        /// script must give every Wound row a value.
        /// </summary>
        private void CreateWoundBaselineDate()
        {
            // Create the new columns first as nullable
            ExecuteNonQuery("ALTER TABLE [Wound] ADD [baselineDate] datetimeoffset NULL");
            ExecuteNonQuery("ALTER TABLE [Wound] ADD [baselineTimeZoneId] nvarchar(64) NULL");

            // Copy the data over from wound graphs for non-new databases, as their schema is up to date. For new databases, the
            // graphs don't exist, so no data to copy there
            if (!IsCreatingNewDatabase)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_UpgradeWoundBaselineData.sql");
            }

            // Add the not-null constraint now we have the data in place
            ExecuteNonQuery("ALTER TABLE [Wound] ALTER COLUMN [baselineDate] datetimeoffset NOT NULL");
            ExecuteNonQuery("ALTER TABLE [Wound] ALTER COLUMN [baselineTimeZoneId] nvarchar(64) NOT NULL");

            // Remove the old non-nullable baselineSeriesFk column
            ExecuteNonQuery("ALTER table [Wound] DROP COLUMN [baselineSeriesFk]");
        }

        private void UpgradeAttributeTypePersistency()
        {
            // A NOT NULL column added with a default fills every existing row with that default,
            // so all current attribute types start with isPersistent = 0.
            ExecuteNonQuery("ALTER TABLE AttributeType ADD isPersistent bit NOT NULL CONSTRAINT DF_AttributeType_isPersistent DEFAULT 0");

            // persistValueRule may be absent, and the flag and drop happen only when it is there.
            // Rows whose rule is NULL or blank, such as '   ', stay 0, and any other rule becomes
            // 1.
            bool columnExists = ColumnExists("AttributeType", "persistValueRule", "dbo");
            if (columnExists)
            {
                ExecuteNonQuery("UPDATE AttributeType SET isPersistent = 1 WHERE persistValueRule IS NOT NULL AND RTRIM(persistValueRule) <> ''");
                ExecuteNonQuery("ALTER TABLE AttributeType DROP COLUMN persistValueRule");
            }
        }

        private void CreateAreaReductionCalculationProcedures()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_CreateCalculateImageNoteArea.sql");
        }

        private void CreateGetBaselineInformationFunction()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_CreateGetBaselineInformationFunction.sql");
        }

        private void AddIsAreaReductionVisibleColumn()
        {
            // The whole step is skipped when the column already exists, so a database that has it
            // keeps its values.
            if (!ColumnExists("WoundGraph", "isAreaReductionVisible", "dbo"))
            {
                ExecuteNonQuery(@"ALTER TABLE dbo.WoundGraph
            ADD isAreaReductionVisible BIT NULL");
                ExecuteNonQuery("UPDATE  dbo.WoundGraph SET isAreaReductionVisible = 0");
                // The max is taken over the whole table, not per wound. With orderIndex values 0,
                // 1, 2 and 2, both rows with 2 get 1 and the others keep 0.
                ExecuteNonQuery(@"UPDATE  dbo.WoundGraph SET isAreaReductionVisible = 1 WHERE orderIndex = (SELECT TOP 1 MAX(orderIndex) FROM dbo.WoundGraph)");
                // This runs last, because every row has been set to 0 or 1 by the two updates
                // above.
                ExecuteNonQuery("ALTER TABLE dbo.WoundGraph ALTER COLUMN isAreaReductionVisible BIT NOT NULL");
            }
        }

        private void AddImageSdrSupport()
        {
            ExecuteNonQuery(
                "INSERT INTO ImageFormat (id, format, allowTracing, hasLaserDetection, showInBucket, description) " +
                "VALUES ('164a7656-d59f-4564-bd47-4915804f9afc', 3, 0, 0, 0, 'Image')");

            // The column is nullable, so only rows matched by the update below get a value and the
            // rest stay NULL.
            ExecuteNonQuery("ALTER TABLE dbo.AttributeType ADD imageCaptureSource smallint NULL");

            // Imaging devices now have no capture source, and nothing was using manual image capture before
            ExecuteNonQuery("UPDATE dbo.AttributeType set imageCaptureSource = 0 WHERE dataType = 1004");

            // Add new system setting to specify the maximum number of image file pixels
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('image-sdr.max-pixel-count', '10000000', 1)");

            // Add new system setting to ask for images to be client-side resized before sending to jpeg server
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('image-sdr.client-resize', 'true', 1)");

            // Add new config for jpeg server quality
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('image-sdr.jpeg-quality', '90', 1)");
        }

        private void CreateStaffUserPatientTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V240_to_V250_CreateStaffUserPatientTable.sql");
        }

        private void MoveEmailSubjectColumn()
        {
            // The column is nullable, so templates that no AssessmentActionOutputEmail row points
            // to keep a NULL subject. If several emails point to one template, SQL Server's UPDATE
            // ... FROM copies one of their subjects, and which one is not defined.
            ExecuteNonQuery("ALTER TABLE EmailTemplateFile ADD [subject] nvarchar(128)");
            ExecuteNonQuery(@"UPDATE EmailTemplateFile
                            SET [subject] = e.emailSubject
                            FROM AssessmentActionOutputEmail e
                            WHERE e.emailTemplateFileFk = EmailTemplateFile.id");

            DropColumn("AssessmentActionOutputEmail ", "emailSubject", "dbo");
        }

        private void InsertHomeAndClinicalUserEmailTemplates()
        {
            // The welcome templates are inserted only on the server and never on clients.
            if (!IsServer)
            {
                return;
            }

            // The ids come from DataAccessConstants and are put into the SQL text directly, so
            // both inserts always use the same fixed ids.
            ExecuteNonQuery($@"INSERT INTO EmailTemplateFile (id, fileName, createdDate, displayFilename, subject)
                             VALUES('{DataAccessConstants.EmailTemplateFileClinicalUser}', 'ClinicalUserEmailTemplate', GETUTCDATE(), 'DefaultClinicalTemplate.cshtml', 'Welcome to Silhouette')");

            ExecuteNonQuery($@"INSERT INTO EmailTemplateFile (id, fileName, createdDate, displayFilename, subject)
                              VALUES('{DataAccessConstants.EmailTemplateFileHomeUser}', 'HomeUserEmailTemplate', GETUTCDATE(), 'DefaultHomeTemplate.cshtml', 'Welcome to Silhouette')");

            // These calls run only after both EmailTemplateFile rows exist.
            CreateDefaultEmailTemplate(DataTypes.DefaultEmailTemplate.HomeUser, "HomeUserEmailTemplate.cshtml");
            CreateDefaultEmailTemplate(DataTypes.DefaultEmailTemplate.ClinicalUser, "ClinicalUserEmailTemplate.cshtml");
        }

        private void AddTypeColumnToEmail()
        {
            // NOT NULL with DEFAULT 0 gives every existing Email row type 0.
            ExecuteNonQuery("ALTER TABLE [Email] ADD [type] int NOT NULL DEFAULT 0");
        }

        private void AddLastQueuedWelcomeEmailColumnToStaffUser()
        {
            // Nullable, so existing staff users start with no queued welcome date.
            ExecuteNonQuery("ALTER TABLE [StaffUser] ADD [lastQueuedWelcomeEmailDate] [datetimeoffset](7) NULL");
        }

        private void AddAccessCodeColumnToPatient()
        {
            // The column is added as nullable so it can be filled before it is made NOT NULL.
            ExecuteNonQuery("ALTER TABLE [Patient] ADD [accessCode] nvarchar(6) NULL");
            // The code is six characters from the GUID's 36-character text form: positions 30–31,
            // 2–3, 15 and 6, lowercased. For example, 12345678-9ABC-DEF0-1234-56789ABCDEF0 gives
            // "AB", "23", "D" and "6", so the code is ab23d6.
            ExecuteNonQuery(@"UPDATE Patient
                             SET accessCode = LOWER(CONCAT(SUBSTRING(CONVERT(varchar(40), id), 30, 2),
                                                           SUBSTRING(CONVERT(varchar(40), id), 2, 2),
                                                           SUBSTRING(CONVERT(varchar(40), id), 15, 1),
                                                           SUBSTRING(CONVERT(varchar(40), id), 6, 1)))
                             WHERE accessCode IS NULL");
            ExecuteNonQuery("ALTER TABLE [Patient] ALTER COLUMN [accessCode] nvarchar(6) NOT NULL");
        }

        private void AddUniqueIndexToStaffUserEmailColumn()
        {
            // This finds non-deleted users whose non-empty email is shared with another
            // non-deleted user. It uses the same predicate as the filtered index below, so an
            // empty result means the index can be built.
            string duplicateEmailStr = @"SELECT su.id, su.login, su.email
                    FROM StaffUser su
                    INNER JOIN (SELECT email
			                          FROM StaffUser
			                          WHERE isDeleted = 0 AND email IS NOT NULL AND email <> ''
			                          GROUP BY email
			                          HAVING COUNT(*) > 1) dt ON dt.email = su.email
                    WHERE su.isDeleted = 0";
            var duplicateEmailResult = ExecuteQuery(duplicateEmailStr);

            // Two active users with one address both get logged and the upgrade throws. If one of
            // them is deleted, the check passes and the index is created.
            if (duplicateEmailResult.Any())
            {
                Log.Error("Database contains staff users with duplicated email addresses.");

                foreach (var row in duplicateEmailResult)
                {
                    Log.Error($"StaffUser Id: '{row[0]}'  Login: '{row[1]}'  Email: '{row[2]}'");
                }

                throw new InvalidOperationException("The database contains staff users with duplicated email addresses.");
            }

            ExecuteNonQuery("CREATE UNIQUE NONCLUSTERED INDEX [IX_StaffUser_email] ON [StaffUser] (email) WHERE email IS NOT NULL AND email <> '' AND isdeleted = 0");
        }
    }
}
