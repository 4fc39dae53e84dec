/*
 * Upgrades a database schema from 20.0 to 21.0. OnUpgrade runs a fixed sequence of private steps,
 * each sending SQL through the base class helpers ExecuteNonQuery, ExecuteQuery,
 * ExecuteScriptResource and DropIndex, and then returns the version the base class reports. The
 * steps add and backfill columns, create triggers, tables and stored procedures, rebuild indexes
 * to cover only rows with isDeleted = 0, renumber order indexes, and grant extra permission bits
 * to staff groups. Some steps check IsServer and do nothing when it is false, so non-server
 * databases get only part of the change. The steps share no C# state and depend on one another
 * only through the schema, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// The item is registered twice with the same version pair, once for IsConnect false and once
    /// for IsConnect true, so the same upgrade applies to both kinds of database.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "20.0", UpgradedSchemaVersion = "21.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "20.0", UpgradedSchemaVersion = "21.0", IsConnect = true)]
    internal class V200_to_V210 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // The columns must be added before AddSqlTriggersForLastCentralDate runs, because the
            // triggers it creates write to lastCentralChangeDate.
            AddLastCentralChangeDateColumns();
            AddSqlTriggersForLastCentralDate();
            CreateAuditLogActionTable();
            CreateSyncConflictLogTable();
            AddOrderColumnToBackgroundTableSync();
            AddAuditLogIdDefault();
            CreateDeletePatientStoredProcedure();
            CreateDeleteWoundStoredProcedure();
            CreateDeleteAssessmentStoredProcedure();
            CreateMoveAssessmentStoredProcedure();
            CreateMoveImageStoredProcedure();
            UpdateIndexesToExcludeDeletedRows();
            UpdateOrderIndexValuesToBeSequential();
            SetDefaultWoundDeletePermission();
            SetDefaultAssessmentDeletePermission();
            AddShowInBucketFlagToImageCaptureTable();
            // The returned version is whatever the base class reports as the upgraded schema
            // version. Every step above has already run by this point.
            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Adds showInBucket to ImageCapture and backfills it. Existing rows get 1, and then only
        /// the rows matching the two listed imageFormatFk values with no woundAttributeFk are set
        /// to 0. The final ALTER restates the column type without NOT NULL.
        /// </summary>
        private void AddShowInBucketFlagToImageCaptureTable()
        {
            // Add nullable column
            ExecuteNonQuery("alter table [imagecapture] add showInBucket bit null");

            // Set default value for all existing rows
            ExecuteNonQuery("update imagecapture set showInBucket = 1");

            // Update the filter out image from the bucket if required.
            // In this version we only need to block full body images where there is nothing else in the wound i.e. the wound attribute is not set
            ExecuteQuery("update imagecapture set showInBucket = 0 where (imageFormatFk = 'A2BCAF2B-189B-4CB1-B237-D4DC770EFAD5' or imageFormatFk = 'FF6FECC4-089B-431F-BC8B-32E1B0395458') and woundAttributeFk is null");

            // Set the column allows nulls
            ExecuteNonQuery("alter table [imagecapture] alter column showInBucket bit");
        }

        private void SetDefaultWoundDeletePermission()
        {
            // Bitwise grant: a group whose woundRights has both bits 1 and 2 set, and whose
            // patientRights has bit 16, also gets bit 4. For example, woundRights 3 becomes 7 and
            // 11 becomes 15, while 1 or 2 stay unchanged. Running it again changes nothing,
            // because OR with 4 is idempotent.
            const string updateStaffGroupWoundDeleteRights = @"update StaffGroup 
                                                              set woundRights = (woundRights | 4) 
                                                              where (woundRights & 3) = 3 and (patientRights & 16) = 16";
            ExecuteNonQuery(updateStaffGroupWoundDeleteRights);
        }

        private void SetDefaultAssessmentDeletePermission()
        {
            // Same pattern as the wound rights, but only bit 2 of assessmentRights is required.
            // For example, 2 becomes 6 and 3 becomes 7, while 1 stays 1. Every group still also
            // needs patientRights bit 16.
            const string updateStaffGroupAssessmentDeleteRights = @"update StaffGroup 
                                                                    set assessmentRights = (assessmentRights | 4) 
                                                                    where (assessmentRights & 2) = 2 and (patientRights & 16) = 16";

            ExecuteNonQuery(updateStaffGroupAssessmentDeleteRights);
        }

        /// <summary>
        /// Rewrites orderIndex into gap-free sequences starting at 0 on three levels: assessment
        /// types within each type value, attribute-set links within each assessment type, and
        /// attribute types within each linked attribute set. Each row is updated one at a time by
        /// id.
        /// </summary>
        private void UpdateOrderIndexValuesToBeSequential()
        {
            const string getAllAssessmentTypes = @"SELECT id, type, orderIndex, name 
                                                   FROM AssessmentType";

            // Each row is projected to a tuple of id, type, orderIndex and name. The casts assume
            // the columns come back as those exact CLR types.
            var assessmentTypes = ExecuteQuery(getAllAssessmentTypes).Select(x => Tuple.Create((Guid)x[0], (AssessmentType.Type)x[1], (int)x[2], (string)x[3])).ToArray();

            foreach (var group in assessmentTypes.GroupBy(x => x.Item2))
            {
                // Ties on orderIndex are broken by name. For example, rows (5,"B"), (5,"A") and
                // (9,"C") become A=0, B=1 and C=2.
                var ordered = group.OrderBy(x => x.Item3).ThenBy(x => x.Item4).ToArray();

                for (var i = 0; i < ordered.Length; i++)
                {
                    const string setAssessmentOrderIndex = @"UPDATE AssessmentType
                                                             SET orderIndex = @orderIndex
                                                             WHERE id = @assessmentTypeId";

                    ExecuteNonQuery(setAssessmentOrderIndex, new Dictionary<string, object> { { "@assessmentTypeId", ordered[i].Item1 }, { "@orderIndex", i } });
                }
            }

            // This loop runs over every assessment type loaded above, whatever its type group.
            foreach (var assessmentTypeId in assessmentTypes.Select(x => x.Item1))
            {
                // Only links with isDeleted = 0 are read and renumbered, so deleted links keep
                // their old orderIndex.
                const string getAllAttributeSets = @"SELECT id, orderIndex, attributeSetFk
                                                     FROM AttributeSetAssessmentType 
                                                     WHERE assessmentTypeFk = @assessmentTypeId AND isDeleted = 0
                                                     ORDER BY orderIndex";

                var attributeSetAssessmentTypes = ExecuteQuery(getAllAttributeSets, new Dictionary<string, object> { { "@assessmentTypeId", assessmentTypeId } })
                    .Select(attributeSetAssessmentType =>
                            Tuple.Create((Guid)attributeSetAssessmentType[0], // id
                                         (int)attributeSetAssessmentType[1], // orderIndex
                                         (Guid)attributeSetAssessmentType[2])) // attributeSetFk
                    .OrderBy(x => x.Item2)
                    .ToArray();

                for (var i = 0; i < attributeSetAssessmentTypes.Length; i++)
                {
                    var current = attributeSetAssessmentTypes[i];

                    const string setAttributeSetAssessmentTypeOrderIndex = @"UPDATE AttributeSetAssessmentType
                                                                             SET orderIndex = @orderIndex
                                                                             WHERE id = @attributeSetAssessmentTypeId";
                    ExecuteNonQuery(setAttributeSetAssessmentTypeOrderIndex, new Dictionary<string, object> { { "@attributeSetAssessmentTypeId", current.Item1 }, { "@orderIndex", i } });
                }

                // Distinct stops an attribute set from being renumbered twice when an assessment
                // type links it more than once. A set shared by several assessment types is still
                // renumbered once per type, but after the first pass its values are already
                // 0..n-1, so later passes write the same numbers.
                var attributeSetIds = attributeSetAssessmentTypes.Select(x => x.Item3).Distinct().ToArray();

                foreach (var attributeSetId in attributeSetIds)
                {
                    // Unlike the link query, this query has no isDeleted filter, so every
                    // attribute type in the set takes part in the numbering.
                    const string getAllAttributeTypes = @"SELECT id, orderIndex 
                                                          FROM AttributeType 
                                                          WHERE attributeSetFk = @attributeSetId
                                                          ORDER BY orderIndex";
                    var attributeTypes = ExecuteQuery(getAllAttributeTypes, new Dictionary<string, object> { { "@attributeSetId", attributeSetId } })
                        .Select(attributeSet => Tuple.Create((Guid)attributeSet[0], (int)attributeSet[1]) /* id, orderIndex */)
                        .OrderBy(x => x.Item2)
                        .ToArray();

                    for (var i = 0; i < attributeTypes.Length; i++)
                    {
                        var current = attributeTypes[i];

                        const string setAttributeTypeOrderIndex = @"UPDATE AttributeType
                                                                  SET orderIndex = @orderIndex
                                                                  WHERE id = @attributeTypeId";
                        ExecuteNonQuery(setAttributeTypeOrderIndex, new Dictionary<string, object> { { "@attributeTypeId", current.Item1 }, { "@orderIndex", i } });
                    }
                }
            }
        }

        /// <summary>
        /// The new column is NOT NULL with a default of 0, so SQL Server fills every existing row
        /// with 0 as the column is added.
        /// </summary>
        private void AddOrderColumnToBackgroundTableSync()
        {
            if (IsServer)
            {
                // BackGroundTableSync is not a db domain entity.  This adds a new column to the database table.
                ExecuteNonQuery(@"ALTER TABLE [dbo].[BackGroundTableSync] ADD [order] int NOT NULL DEFAULT(0)");
            }
        }

        private void CreateSyncConflictLogTable()
        {
            if (IsServer)
            {
                // SyncConflictLog is not a db domain entity.  This creates a brand new database table.
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateSyncConflictLogTable.sql");
            }
        }

        private void CreateAuditLogActionTable()
        {
            // AuditLogAction is not a db domain entity.  This creates a brand new database table.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateAuditLogActionTable.sql");
        }

        /// <summary>
        /// Patient, Wound and Series each get lastCentralChangeDate. New inserts are filled by the
        /// GETUTCDATE() default.
        /// </summary>
        private void AddLastCentralChangeDateColumns()
        {
            var tables = new[] { "Patient", "Wound", "Series" };

            foreach (var table in tables)
            {
                // Add column as nullable, set value to serverChange date for existing rows (saved as utc date) and then make column required
                ExecuteNonQuery($"ALTER TABLE {table} ADD [lastCentralChangeDate] datetime NULL DEFAULT (GETUTCDATE())");
                // A nullable column added with a default leaves existing rows NULL, so this step
                // copies serverChangeDate into them. The next ALTER succeeds only if no row is
                // left NULL, which requires serverChangeDate to be non-null on every existing row.
                ExecuteNonQuery($"UPDATE {table} SET [lastCentralChangeDate] = [serverChangeDate] WHERE [lastCentralChangeDate] IS NULL");
                ExecuteNonQuery($"ALTER TABLE {table} ALTER COLUMN [lastCentralChangeDate] datetime NOT NULL");
            }
        }

        /// <summary>
        /// Runs only on the server. It adds an AFTER UPDATE trigger on Patient and Wound, then runs
        /// a script for Series, so that updates stamp lastCentralChangeDate with the current UTC
        /// time.
        /// </summary>
        private void AddSqlTriggersForLastCentralDate()
        {
            if (!IsServer)
            {
                return;
            }

            var tables = new[] { "Patient", "Wound" };

            foreach (var tableName in tables)
            {
                // Template in which %tablename% is replaced per table. For "Patient" this yields
                // trigger PatientUpdateLastCentralChangeDate on [dbo].[Patient]. The
                // INSERTED/DELETED check limits the body to updates, and the join on id touches
                // only the rows that were updated.
                const string createTrigger = @"CREATE TRIGGER [dbo].[%tablename%UpdateLastCentralChangeDate] ON [dbo].[%tablename%]
                            AFTER UPDATE 
                            AS
                            BEGIN
                              SET NOCOUNT ON;  
                               IF EXISTS(SELECT * FROM INSERTED) AND EXISTS(SELECT * FROM DELETED)
		                            BEGIN   
			                            -- Update
			                            UPDATE [dbo].[%tablename%]
			                            SET [lastCentralChangeDate] = GETUTCDATE()
			                            FROM INSERTED i
			                            WHERE [dbo].[%tablename%].[id] = i.id
		                            END 
                            END";
                ExecuteNonQuery(createTrigger.Replace("%tablename%", tableName));
                // This enables the trigger by the same name that the Replace above produced, so
                // the name format in both lines must stay in step.
                ExecuteNonQuery($"ALTER TABLE [dbo].[{tableName}] ENABLE TRIGGER [{tableName}UpdateLastCentralChangeDate]");
            }

            // Series gets its trigger from a script resource rather than from the template above.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_AlterCreateSeriesTableTrigger.sql");
        }

        private void AddAuditLogIdDefault()
        {
            if (IsServer)
            {
                // The constraint name DF_Auditlog_id is fixed, so this step expects that no
                // constraint of that name already exists on Auditlog.
                ExecuteNonQuery("ALTER TABLE [dbo].[Auditlog] ADD CONSTRAINT [DF_Auditlog_id] DEFAULT (NEWSEQUENTIALID()) FOR [id]");
            }
        }

        /// <summary>
        /// These five methods each run one script resource by its full manifest name. The name must
        /// match the embedded resource exactly, and the interpolated strings contain no
        /// placeholders.
        /// </summary>
        private void CreateDeleteAssessmentStoredProcedure()
        {
            ExecuteScriptResource($"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateDeleteAssessmentStoredProcedure.sql");
        }

        private void CreateMoveAssessmentStoredProcedure()
        {
            ExecuteScriptResource($"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateMoveAssessmentStoredProcedure.sql");
        }

        private void CreateDeletePatientStoredProcedure()
        {
            ExecuteScriptResource($"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateDeletePatientStoredProcedure.sql");
        }

        private void CreateDeleteWoundStoredProcedure()
        {
            ExecuteScriptResource($"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateDeleteWoundStoredProcedure.sql");
        }

        private void CreateMoveImageStoredProcedure()
        {
            ExecuteScriptResource($"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V200_to_V210_CreateMoveImageStoredProcedure.sql");
        }

        /// <summary>
        /// Recreates the foreign-key and lookup indexes as filtered indexes that include only rows
        /// with isDeleted = 0. Each existing index is dropped first so it can be recreated under
        /// the same name.
        /// </summary>
        private void UpdateIndexesToExcludeDeletedRows()
        {
            // No DropIndex comes before this index, the same as for IDX_Patient_Unit and
            // IDX_Patient_DomainId below, so these names must not already exist on their tables.
            ExecuteNonQuery(@"create nonclustered index [IX_EmailAttachment_Email] on [dbo].[EmailAttachment]([emailFk] ASC) where (isDeleted = 0)");

            DropIndex("ImageCapture", "IX_ImageCapture_PatientFk");
            DropIndex("ImageCapture", "IX_ImageCapture_WoundAttributeFk");

            ExecuteNonQuery(@"create nonclustered index [IX_ImageCapture_PatientFk] on [dbo].[ImageCapture]([patientFk] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IX_ImageCapture_WoundAttributeFk] on [dbo].[ImageCapture]([woundAttributeFk] ASC) where (isDeleted = 0)");

            DropIndex("Outline", "IX_Outline_ImageCaptureFk");

            ExecuteNonQuery(@"create nonclustered index [IX_Outline_ImageCaptureFk] on [dbo].[Outline]([imageCaptureFk] ASC) where (isDeleted = 0)");

            DropIndex("Patient", "IDX_FirstName");
            DropIndex("Patient", "IDX_LastName");

            // Queries whose predicate does not imply isDeleted = 0 cannot use these filtered
            // indexes.
            ExecuteNonQuery(@"create nonclustered index [IDX_FirstName] on [dbo].[Patient]([firstName] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IDX_LastName] on [dbo].[Patient]([lastName] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_Unit] on [dbo].[Patient]([unitFk] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_DomainId] on [dbo].[Patient]([domainId] ASC) where (isDeleted = 0)");

            DropIndex("Ruler", "IX_Ruler_ImageCaptureFk");

            ExecuteNonQuery(@"create nonclustered index [IX_Ruler_ImageCaptureFk] on [dbo].[Ruler]([imageCaptureFk] ASC) where (isDeleted = 0)");

            DropIndex("Series", "IX_Series_AssessmentTypeFk");
            DropIndex("Series", "IX_Series_Date");
            DropIndex("Series", "IX_Series_PatientFk");

            ExecuteNonQuery(@"create nonclustered index [IX_Series_AssessmentTypeFk] on [dbo].[Series]([assessmentTypeFk] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IX_Series_Date] on [dbo].[Series]([date] ASC) where (isDeleted = 0)");
            ExecuteNonQuery(@"create nonclustered index [IX_Series_PatientFk] on [dbo].[Series]([patientFk] ASC) where (isDeleted = 0)");

            DropIndex("Wound", "IX_Wound_PatientFk");

            ExecuteNonQuery(@"create nonclustered index [IX_Wound_PatientFk] on [dbo].[Wound]([patientFk] ASC) where (isDeleted = 0)");
        }
    }
}
