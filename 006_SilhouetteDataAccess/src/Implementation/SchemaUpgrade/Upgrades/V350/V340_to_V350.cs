/*
 * Moves a database schema from version 34.0 to 35.0 for both connect and non-connect databases,
 * through a fixed sequence of steps in OnUpgrade. Besides table, column, index and configuration
 * changes, it back-fills createdInUnitFk on Series and ProgressNote. StoreUnitChangeInformation
 * copies patient unit changes from AuditLog into the session temp table #UnitUpdates, and
 * GetUnitAtDate then finds, for each row, the unit the patient was in at that row's date, caching
 * one patient's change list in the unitChanges field. Some steps depend on the upgrade type,
 * IsServer, IsClient or DataRootDirectory; they may read dashboard JSON files from disk, or move a
 * logo file into an Images folder and record it in CustomFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "34.0", UpgradedSchemaVersion = "35.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "34.0", UpgradedSchemaVersion = "35.0", IsConnect = true)]
    internal class V340_to_V350 : DatabaseUpgradeItem
    {
        /// <summary>
        /// Single-entry cache for GetPatientUnitChanges, holding the change list of the last
        /// patient looked up; it is null until the first lookup. The back-fill queries sort rows by
        /// patientFk, so consecutive rows for one patient reuse it and #UnitUpdates is queried once
        /// per patient.
        /// </summary>
        private UnitChanges unitChanges;

        protected override Version OnUpgrade()
        {
            RemoveDevicePatientTable();

            AddColumnToDefaultUnitFilterTable();

            CreateDashboardTable();
            CreateRoleDashboardTable();

            // Dashboard files are imported only for the standalone type with a data root set, and
            // only after CreateDashboardTable has created the target table.
            if (DataRootDirectory != null)
            {
                if (UpgradeType == DatabaseUpgraderType.SilhouetteConnectStandalone)
                {
                    ImportDashboardTemplateToNewTable();
                }
            }

            CreateIDSequence();

            // Must run before the two AddCreatedInUnitColumnToTable calls, which read the
            // #UnitUpdates temp table built here.
            StoreUnitChangeInformation();

            AddCreatedInUnitColumnToTable("Series");
            AddCreatedInUnitColumnToTable("ProgressNote");

            AddColumnsForAutomaticIdGeneration();

            AddCertificateExpiryConfigurationKeys();
            AddCertificateExpiryEmailTemplates();
            AddInformationalNoteColumns();

            CreateMessageTables();
            CreateCustomFileTable();

            AddColumnToSeries();
            AddColumnToAssessmentTypeTable();
            AddShowOrdersColumnToUnitTable();
            AddMessagesConfiguration();
            AddNewAssessmentTypeForMessage();
            UpdateDashboardPermissions();

            // Unused AuditLog indexes are dropped before UpdateFillFactorOnIndex so they are not
            // rebuilt first; the two new AuditLog indexes are created afterwards, already with
            // fill factor 80.
            DropUnusedIndexesAndColumnsOnAuditLog();

            AddShowDatabaseVersionConfiguration();

            UpdateFillFactorOnIndex();
            CreateIndexesOnAuditLog();
            CreateIndexesOnStaffUserAccessGroup();

            // The logo move writes into CustomFile, so it has to follow CreateCustomFileTable; it
            // runs only for a client with a non-empty DataRootDirectory, while the logo path
            // itself comes from GetDataFolder.
            if (!string.IsNullOrEmpty(DataRootDirectory))
            {
                if (IsClient)
                {
                    MoveExistingCustomLogoToImageFolder();
                }
            }

            return GetUpgradedSchemaVersion();
        }

        private void UpdateDashboardPermissions()
        {
            // Bitwise update: any role whose productRights has bit value 2 set also gains bit
            // value 4. For example, 2 becomes 6 and 3 becomes 7, while 1 or 4 stay as they are.
            ExecuteQuery("UPDATE dbo.Role SET productRights = productRights | 4 WHERE productRights & 2 = 2");
        }

        private void CreateIndexesOnAuditLog()
        {
            // Each index is created only when missing, with fill factor 80 to match the rebuild
            // step.
            if (!IndexExists("IX_AuditLog_NewValueObjectId"))
            {
                ExecuteNonQuery($"create nonclustered index [IX_AuditLog_NewValueObjectId] on [dbo].[AuditLog]([newValueObjectId] ASC) WITH (FILLFACTOR = {80})");
            }

            if (!IndexExists("IX_AuditLog_ObjectId"))
            {
                ExecuteNonQuery($"create nonclustered index [IX_AuditLog_ObjectId] on [dbo].[AuditLog]([objectId] ASC) WITH (FILLFACTOR = {80})");
            }
        }

        private void CreateIndexesOnStaffUserAccessGroup()
        {
            if (!IndexExists("IX_StaffUserAccessGroup_staffUserFk"))
            {
                // Both are filtered indexes that cover only rows with isDeleted = 0; each is
                // created only when missing.
                ExecuteNonQuery($"CREATE NONCLUSTERED INDEX [IX_StaffUserAccessGroup_staffUserFk] ON [dbo].[StaffUserAccessGroup]([staffUserFk] ASC)WHERE ([isDeleted]=(0))WITH (FILLFACTOR = {80})");
            }

            if (!IndexExists("IX_StaffUserAccessGroup_accessGroupFk"))
            {
                ExecuteNonQuery($"CREATE NONCLUSTERED INDEX [IX_StaffUserAccessGroup_accessGroupFk] ON [dbo].[StaffUserAccessGroup]([accessGroupFk] ASC) WHERE ([isDeleted]=(0)) WITH (FILLFACTOR = {80})");
            }
        }

        private void UpdateFillFactorOnIndex()
        {
            // Collects every base table in the dbo and rpt schemas. DimDate is skipped below, and
            // every other table has each of its indexes rebuilt with fill factor 80.
            var result = ExecuteQuery("select TABLE_SCHEMA, TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE' and (TABLE_SCHEMA = 'dbo' or TABLE_SCHEMA = 'rpt')");
            foreach (var row in result)
            {
                string schemaName = (string)row[0];
                string tableName = (string)row[1];
                if (tableName == "DimDate") continue;

                // index_id 0 is the heap entry of a table without a clustered index, and
                // is_hypothetical rows are not real indexes, so both are left out. The table is
                // passed as a parameter in its bracketed schema.table form.
                string indexQuery = "SELECT name AS Index_Name FROM sys.indexes WHERE is_hypothetical = 0 AND index_id != 0 AND object_id = OBJECT_ID(@objectName);";
                var indexParameters = new Dictionary<string, object>
                {
                    ["@objectName"] = $"{QuoteName(schemaName)}.{QuoteName(tableName)}"
                };

                var indexResult = ExecuteQuery(indexQuery, indexParameters);

                foreach (var indexRow in indexResult)
                {
                    var indexName = indexRow[0];

                    // Index, schema and table names come from the catalog and cannot be parameters
                    // in ALTER INDEX, so each one is bracket-quoted through QuoteName.
                    string rebuildIndexQuery = $"ALTER INDEX {QuoteName(Convert.ToString(indexName))} ON {QuoteName(schemaName)}.{QuoteName(tableName)} REBUILD WITH (FILLFACTOR = {80})";

                    Log.InfoFormat("Rebuilding index '{0}'", indexName);
                    ExecuteNonQuery(rebuildIndexQuery);
                }
            }
            Log.InfoFormat("Index Rebuild Complete", Array.Empty<object>());
        }

        private static string QuoteName(string name)
        {
            // Wraps a name in square brackets and doubles each closing bracket inside it, so a]b
            // becomes [a]]b]; null is treated as empty and gives [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private void DropUnusedIndexesAndColumnsOnAuditLog()
        {
            DropIndex("AuditLog", "IX_AuditLog_NewValueObjectId_ObjectId");
            DropIndex("AuditLog", "IX_AuditLog_Archived_AuditLogControlFk_ObjectId_Id");
            DropIndex("AuditLog", "IX_AuditLog_ObjectId_StaffUserFk_AuditLogControlFk_ChangedDate");
            // The three named indexes are dropped first, then the archived column is removed
            // together with its constraints.
            RemoveColumnAndConstraints("AuditLog", "archived");
        }

        private void CreateCustomFileTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_CreateCustomFileTable.sql");
        }

        private void StoreUnitChangeInformation()
        {
            Log.Info("Storing patient unit changes in temporary table...");

            // Audit log control id that both statements below filter on; only AuditLog rows with
            // this id reach #UnitUpdates.
            var unitFkAuditLogControlId = new Guid("F51FD1EE-6925-5382-BD3B-CAFD2B4885C8");

            // the newValueObjectId column on the AuditLog table is new, this can be a server/client issue, so we add this after we
            // are sure a column was added
            ExecuteNonQuery($"update Auditlog set newValueObjectId = try_cast(newValue as uniqueidentifier) where auditLogControlFK = '{unitFkAuditLogControlId}' and newValueObjectId is null and newValue is not null");

            // TRY_CAST yields null for a newValue that is not a valid GUID, so such rows keep a
            // null newValueObjectId and are left out of the temp table. A # temp table belongs to
            // the current database session, so the later reads in GetPatientUnitChangesImpl depend
            // on that session still being in use.
            ExecuteNonQuery("create table #UnitUpdates(patientId uniqueidentifier, unitId uniqueidentifier, changedDate datetime);");
            
            // The temp table is used for quick lookup later on so only including audit logs that have a value for unitFk 
            ExecuteNonQuery($"insert into #UnitUpdates (patientId, unitId, changedDate) select objectId, newValueObjectId, changedDate from AuditLog where auditLogControlFK = '{unitFkAuditLogControlId}' and newValueObjectId is not null");
            
            // The patientId index serves the per-patient lookup in GetPatientUnitChangesImpl,
            // which runs once for each patient being back-filled.
            ExecuteNonQuery("create nonclustered index IX_UnitUpdates_PatientId on #UnitUpdates (patientId)");

            Log.Info("Storing patient unit changes in temporary table complete.");
        }

        private void AddCreatedInUnitColumnToTable(string tableName)
        {
            if (ColumnExists(tableName, "createdInUnitFk"))
            {
                // If the column already exists, exit early, the schema number should be wrong
                return;
            }
            
            // The column is added with the flag false, filled row by row, and then altered with
            // the flag true; the fill has to happen between these two calls.
            CreateColumn(tableName, "createdInUnitFk", "uniqueidentifier", false);
            // Series gets assessment data, and any other table name is treated as ProgressNote.
            if (tableName == "Series")
            {
                Log.Info("Updating assessments with unit data");
                SetAssessmentCreatedInUnit();
                Log.Info("Completed updating assessments with unit data");
            }
            else
            {
                Log.Info("Updating progress notes with unit data");
                SetProgressNoteCreatedInUnit();
                Log.Info("Completed updating progress notes with unit data");
            }

            AlterColumn(tableName, "createdInUnitFk", "uniqueidentifier", true);
            // Constraint and index names are built from the table name, for example FK_Series_Unit
            // and IX_Series_CreatedInUnitFk; the index covers only rows with isDeleted = 0.
            ExecuteNonQuery($"ALTER TABLE [{tableName}] ADD CONSTRAINT [FK_{tableName}_Unit] FOREIGN KEY (createdInUnitFk) REFERENCES Unit(Id)");
            ExecuteNonQuery($"CREATE NONCLUSTERED INDEX [IX_{tableName}_CreatedInUnitFk] ON [dbo].[{tableName}] ([createdInUnitFk] ASC) WHERE ([isDeleted]=(0))");
        }

        private void SetProgressNoteCreatedInUnit()
        {
            // A progress note's creation date is taken from the generatedDate of its revision 1.
            // Sorting by patientFk keeps each patient's notes together so the unitChanges cache is
            // reused.
            var progressNotes = ExecuteQuery("select pn.id, pn.patientFk, pnr.generatedDate from ProgressNote pn inner join ProgressNoteRevision pnr on pnr.progressNoteFk = pn.id where revision = 1 order by pn.patientFk");
            foreach (var row in progressNotes)
            {
                var progressNoteId = (Guid)row[0];
                var patientId = (Guid)row[1];
                // The cast requires the column value to be a DateTimeOffset; any other value
                // throws and ends up in the catch below.
                var createdDate =  (DateTimeOffset)row[2];

                try
                {
                    var unitId = GetUnitAtDate(patientId, createdDate.UtcDateTime);
                    var parameters = new Dictionary<string, object>
                    {
                        ["@unitId"] = unitId,
                        ["@progressNoteId"] = progressNoteId
                    };
                    ExecuteNonQuery("update ProgressNote set createdInUnitFk = @unitId where id = @progressNoteId", parameters);
                }
                catch
                {
                   // The id is logged and the exception rethrown, so one failing row stops the
                   // whole upgrade.
                   Log.ErrorFormat("Error setting the createdInUnitFk for assessment '{0}'", progressNoteId);
                   throw;
                }
            }
        }

        private void SetAssessmentCreatedInUnit()
        {
            // Series.date serves as the assessment's creation date; ordering by patientFk groups
            // rows by patient for the cache.
            var assessments = ExecuteQuery("select id, patientFk, date from Series order by patientFk");
            foreach (var row in assessments)
            {
                var assessmentId = (Guid)row[0];
                var patientId = (Guid)row[1];
                var createdDate =  (DateTimeOffset)row[2];

                try
                {
                    var unitId = GetUnitAtDate(patientId, createdDate.UtcDateTime);
                    var parameters = new Dictionary<string, object>
                    {
                        ["@unitId"] = unitId,
                        ["@assessmentId"] = assessmentId
                    };
                    ExecuteNonQuery("update Series set createdInUnitFk = @unitId where id = @assessmentId", parameters);
                }
                catch
                {
                   Log.ErrorFormat("Error setting the createdInUnitFk for assessment '{0}'", assessmentId);
                   throw;
                }
            }
        }

        /// <summary>
        /// Picks the unit a patient was in at a given UTC date. With changes to unit A on day 10
        /// and unit B on day 20, day 15 gives A and day 25 gives B. Day 5, before any change, gives
        /// the first change's unit A. A patient with no recorded change falls back to
        /// Patient.unitFk.
        /// </summary>
        private Guid GetUnitAtDate(Guid patientId, DateTime date)
        {
            var patientUnitChanges = GetPatientUnitChanges(patientId);

            // using nullabe guid because Guid.null (value type) equals an actual unit id
            Guid? unitId = null;
            foreach (var change in patientUnitChanges.Changes)
            {
                // Changes are sorted ascending by date, so the loop stops at the first change
                // after the date and keeps the last one on or before it; a change at exactly the
                // same instant counts.
                if (change.Date > date) break;
                unitId = change.UnitId;
            }

            if (unitId.HasValue)
            {
                return unitId.Value;
            }

            // Every recorded change lies after the date, so the earliest known unit is used.
            if (patientUnitChanges.Changes.Any())
            {
                return patientUnitChanges.Changes.First().UnitId;
            }

            var parameters = new Dictionary<string, object>
            {
                ["@patientId"] = patientId
            };
            // Only reached when #UnitUpdates holds no change for this patient.
            return ExecuteScalar<Guid>("select unitFk from Patient where id = @patientId", parameters);
        }

        private UnitChanges GetPatientUnitChanges(Guid patientId)
        {
            // A null cache also triggers a load, since null never equals a Guid.
            if (unitChanges?.PatientId != patientId)
            {
                unitChanges = GetPatientUnitChangesImpl(patientId);
            }

            return unitChanges;
        }

        private UnitChanges GetPatientUnitChangesImpl(Guid patientId)
        {
            var parameters = new Dictionary<string, object>
            {
                ["@patientId"] = patientId
            };
            // Rows are ordered by changedDate, which GetUnitAtDate relies on for its early break.
            var result = ExecuteQuery("select unitId, changedDate from #UnitUpdates where patientId = @patientId order by changedDate", parameters);
            var changes = result.Select(row => new UnitChange
            {
                UnitId = (Guid)row[0],
                Date = (DateTime)row[1],
            }).ToList();

            return new UnitChanges
            {
                PatientId = patientId,
                Changes = changes,
            };
        }

        private void AddInformationalNoteColumns()
        {
            CreateColumnIfNotExists("AttributeType", "infoEditMode", "nvarchar(max)", false);
            CreateColumnIfNotExists("AttributeType", "infoViewMode", "nvarchar(max)", false);
        }

        private void RemoveDevicePatientTable()
        {
            DropTableIfExists("DevicePatient");
        }

        private void AddColumnToDefaultUnitFilterTable()
        {
            CreateColumnIfNotExists("DefaultUnitFilter", "dateOfBirth", "datetime", false);
        }

        private void AddColumnToSeries()
        {
            CreateColumnIfNotExists("Series", "lastSavedAnatomyFk", "uniqueidentifier", false);

            // We update all the assessments with the anatomy from the wound.
            // This is because there are some huge assessments so setting the default value in the column creation can fail with timeout issue.
            string query = @"UPDATE Series SET Series.lastSavedAnatomyFk = w.anatomyFk FROM Series s INNER JOIN Wound w ON s.woundFk = w.id";
            // Series without a matching Wound row keep a null lastSavedAnatomyFk; the update runs
            // on every pass and overwrites earlier values.
            ExecuteNonQuery(query);
        }

        private void CreateDashboardTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_CreateDashboardTable.sql");
        }

        private void CreateRoleDashboardTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_CreateRoleDashboardTable.sql");
        }

        private void ImportDashboardTemplateToNewTable()
        {
            string dashboardRootDirectory = Path.Combine(DataRootDirectory, "Dashboards");

            // Nothing is imported when either the Dashboards folder or the Dashboard table is
            // missing.
            if (!Directory.Exists(dashboardRootDirectory) || !TableExists("Dashboard"))
            {
                return;
            }

            // Each entry under Dashboards is expected to be named by a dashboard GUID;
            // ImportDashboardFromDirectory logs and skips any name that does not parse as a GUID.
            var dashboardDirectories = Directory.EnumerateFileSystemEntries(dashboardRootDirectory);

            foreach (var dashboardDirectory in dashboardDirectories)
            {
                ImportDashboardFromDirectory(dashboardDirectory);
            }
        }

        private void ImportDashboardFromDirectory(string dashboardDirectory)
        {
            // The entry name becomes the dashboard id, so an entry named with a valid GUID string
            // gives that GUID as Dashboard.id.
            string guidText = Path.GetFileName(dashboardDirectory);

            if (!Guid.TryParse(guidText, out Guid id))
            {
                Log.ErrorFormat("Invalid GUID format: '{0}' is not a valid GUID in the directory '{1}'", guidText, dashboardDirectory);
                return;
            }

            // Only one JSON file per folder is imported, whichever Directory.GetFiles returns
            // first. Its name without extension becomes the dashboard name, and its full text
            // becomes the template.
            string firstJsonFile = Directory.GetFiles(dashboardDirectory, "*.json").FirstOrDefault();

            if (string.IsNullOrEmpty(firstJsonFile))
            {
                Log.ErrorFormat("No JSON files found in the directory '{0}'", dashboardDirectory);
                return;
            }

            string name = Path.GetFileNameWithoutExtension(firstJsonFile);
            string template = File.ReadAllText(firstJsonFile);

            InsertDashboard(id, name, template);
        }

        private void InsertDashboard(Guid id, string name, string template)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@id", id },
                { "@name", name },
                { "@template", template }
            };

            ExecuteNonQuery(@"INSERT INTO Dashboard (id, name, template)
          VALUES (@id, @name, @template)", parameters);

        }

        private void CreateIDSequence()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_ID_sequence.sql");
        }

        private void AddColumnsForAutomaticIdGeneration()
        {
            // Three AttributeType columns for automatic id generation; only isIdAutoGenerated gets
            // a default, 0.
            CreateColumnIfNotExists("AttributeType", "isIdAutoGenerated", "bit", true, "0");
            CreateColumnIfNotExists("AttributeType", "idPrefix", "nvarchar(10)", false);
            CreateColumnIfNotExists("AttributeType", "idDigits", "smallint", false);
        }

        private void AddCertificateExpiryConfigurationKeys()
        {
            // Both keys are added only on a server database.
            if (IsServer)
            {
                AddOrUpdateConfigurationValue("3d-mobile.certificate-expiry-alert-email-enabled", "false", false);
                AddOrUpdateConfigurationValue("3d-mobile.certificate-expiry-alert-email-group", string.Empty, false);
            }
        }

        private void AddCertificateExpiryEmailTemplates()
        {
            if(IsServer)
            {
                // The two rows are inserted together only when neither id exists. If one or both
                // are already present, nothing in this block runs, including writing the default
                // template files.
                int numberOfCertificateExpireTemplates = ExecuteScalar<int>($"SELECT count(*) FROM EmailTemplateFile WHERE id in ('{DataAccessConstants.EmailTemplateFileCertificateExpiring}','{DataAccessConstants.EmailTemplateFileCertificateExpired}')");

                if (numberOfCertificateExpireTemplates == 0)
                {
                    ExecuteNonQuery($@"INSERT INTO EmailTemplateFile (id, fileName, createdDate, displayFilename, subject)
                             VALUES
                             ('{DataAccessConstants.EmailTemplateFileCertificateExpiring}', 'SurfaceModelingServiceCertificateExpiringEmailTemplate', GETUTCDATE(), 'DefaultExpiringCertificateEmailTemplate.cshtml', 'Surface Modeling Service authentication certificate about to expire'),
                             ('{DataAccessConstants.EmailTemplateFileCertificateExpired}', 'SurfaceModelingServiceCertificateExpiredEmailTemplate', GETUTCDATE(), 'DefaultExpiredCertificateEmailTemplate.cshtml', 'Surface Modeling Service authentication certificate has expired')");

                    CreateDefaultEmailTemplate(DefaultEmailTemplate.SurfaceModelingServiceCertificateExpiring, "SurfaceModelingServiceCertificateExpiringEmailTemplate.cshtml");
                    CreateDefaultEmailTemplate(DefaultEmailTemplate.SurfaceModelingServiceCertificateExpired, "SurfaceModelingServiceCertificateExpiredEmailTemplate.cshtml");
                }
            }
        }

        private void CreateMessageTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_CreateMessageTables.sql");
        }

        private void AddColumnToAssessmentTypeTable()
        {
            CreateColumnIfNotExists("AssessmentType", "isAllNotesIncluded", "bit", true, "1");
        }

        private void AddShowOrdersColumnToUnitTable()
        {
            CreateColumnIfNotExists("Unit", "showOrders", "BIT", true, "1");
        }

        private void AddMessagesConfiguration()
        {
            AddOrUpdateConfigurationValue("messages.enabled", "false", true);
        }

        private void AddShowDatabaseVersionConfiguration()
        {
            AddOrUpdateConfigurationValue("about-screen.show-database-version.enabled", "true", true);
        }

        private void AddNewAssessmentTypeForMessage()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V350.V340_to_V350_AddNewAssessmentTypeForMessage.sql");
        }

        private void MoveExistingCustomLogoToImageFolder()
        {
            var dataFolder = GetDataFolder();
            // The logo is looked for directly in the data folder and, if present, moved into its
            // Images subfolder.
            var logoFile = Path.Combine(dataFolder, "customer-logo.png");

            if (string.IsNullOrEmpty(dataFolder) || !File.Exists(logoFile))
            {
                return;
            }

            var imageFolder = Path.Combine(dataFolder, "Images");
            var imagePath = Path.Combine(imageFolder, Path.GetFileName(logoFile));

            if (!Directory.Exists(imageFolder))
            {
                Directory.CreateDirectory(imageFolder);
            }

            // Copying with overwrite and then deleting acts as a move that replaces any logo
            // already in Images; the CustomFile record is then written from the file's new
            // location.
            File.Copy(logoFile, imagePath, true);
            File.Delete(logoFile);

            AddLogoIntoCustomFileTable(imagePath);
        }

        private string GetDataFolder()
        {
            string folderType = string.Empty; 
            
            // Any other upgrade type leaves folderType empty, so the path becomes relative:
            // GALTETEC Medical Limited\SilhouetteConnect.
            switch(UpgradeType)
            {
                // The standalone type uses the machine-wide common application data folder, and
                // the syncing type uses the per-user local application data folder.
                case DatabaseUpgraderType.SilhouetteConnectStandalone:
                    folderType = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;
                case DatabaseUpgraderType.SilhouetteConnectSyncing:
                    folderType = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;
                default:
                    break;
            }

            return Path.Combine(folderType, "GALTETEC Medical Limited", "SilhouetteConnect");
        }

        private void AddLogoIntoCustomFileTable(string logoPath)
        {
          // Upsert keyed on [Key] 'customerlogo': an existing row gets only its eTag replaced;
          // otherwise a new row is inserted with a fresh id, a fixed filename and a PNG mime type.
          string query = @"IF EXISTS (SELECT 1 FROM CustomFile WHERE [Key] = 'customerlogo')
                BEGIN
                    UPDATE CustomFile
                    SET eTag = @eTag
                    WHERE [Key] = 'customerlogo';
                END
                ELSE
                BEGIN
                    INSERT INTO CustomFile (id, [Key], eTag, filename, mimeType)
                    VALUES (NEWID(),'customerlogo', @eTag, 'customer-logo.png', 'image/png');
                END";
          
          var parameters = new Dictionary<string, object>
          {
             { "@eTag", GetEtag(File.ReadAllBytes(logoPath))}
          };

          ExecuteNonQuery(query, parameters);
        }

        /// <summary>
        /// Builds the eTag from the SHA-256 hash of the file bytes, writing each byte as lowercase
        /// hex without zero padding, so byte 0x0A gives a and 0x1F gives 1f; the result is 32 to 64
        /// characters long.
        /// </summary>
        private string GetEtag(byte[] imageData)
        {
            string eTag = string.Empty;
            using (var sha256 = SHA256.Create())
            {
                byte[] hashValue = sha256.ComputeHash(imageData);

                eTag = string.Concat(hashValue.Select(b => b.ToString("x")));
            }

            return eTag;
        }

        /// <summary>
        /// One entry of a patient's unit history read from #UnitUpdates: the new unit and the time
        /// it was set.
        /// </summary>
        private class UnitChange
        {
            public Guid UnitId { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Change list of one patient, ordered by date, as held in the unitChanges cache; PatientId
        /// decides whether the cache matches a lookup.
        /// </summary>
        private class UnitChanges
        {
            public Guid PatientId { get; set; }
            public List<UnitChange> Changes { get; set; }
        }
    }
}
