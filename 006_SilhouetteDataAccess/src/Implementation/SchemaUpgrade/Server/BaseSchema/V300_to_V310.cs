/*
 * Upgrades a server database schema from version 30.0 to 31.0 by running a fixed series of SQL
 * changes through helpers inherited from DatabaseUpgradeItem. OnUpgrade calls each private step
 * once, in a set order, and then returns the upgraded schema version. The steps add configuration
 * rows and an image format, create and reshape tables for mobile 2D images and fiducials, rename
 * the staff group tables to role tables, and repair assessment type slugs. They also backfill
 * login attempt client ids and rebuild indexes. Some steps depend on earlier ones, so the order of
 * calls matters.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    using System;
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// The same upgrade is registered twice, once with IsConnect false and once with IsConnect
    /// true, so both kinds of database take the same 30.0 to 31.0 path.
    /// </summary>
    [DatabaseUpgradeItemAttribute(
        OriginalSchemaVersion = "30.0",
        UpgradedSchemaVersion = "31.0",
        IsConnect = false)]
    [DatabaseUpgradeItemAttribute(
        OriginalSchemaVersion = "30.0",
        UpgradedSchemaVersion = "31.0",
        IsConnect = true)]
    internal class V300_to_V310 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            Insert2DMobileImageResizingConfigurationSetting();
            AddM2DImageFormat();
            CreateMobile2DImageDataTable();
            UpdateAuditLogActionTable();
            DetectedFiducialTableChanges();
            InsertFiducialDetectionConfiguration();
            AddUserDefaultFiducial();
            RenameStaffGroupTable();
            // This must run after RenameStaffGroupTable, because its SQL refers to
            // dbo.RoleAssessmentType, which only exists under that name once the rename is done.
            RemovePatientNotesAndSystemAssessmentsFromRoleAssessmentTypes();
            RenameFiducialTypeColumns();
            TruncateSlugName();
            InsertAllowCapturesFromNonMobileBrowserConfiguration();
            UpdateLoginAttemptLogClientIds();
            UpdateIndexesToIncludeDeletedRows();

            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Each index is dropped before it is recreated under the same name, since CREATE INDEX
        /// fails when an index with that name already exists on the table. Adding isDeleted as an
        /// included column lets queries that filter on it be served from the index alone.
        /// </summary>
        private void UpdateIndexesToIncludeDeletedRows()
        {
            DropIndex("ImageCapture", "IX_ImageCapture_WoundAttributeFk");
            ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_ImageCapture_WoundAttributeFk] on [dbo].[ImageCapture]([woundAttributeFk] ASC) INCLUDE (isDeleted)");

            DropIndex("Outline", "IX_Outline_ImageCaptureFk");
            ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_Outline_ImageCaptureFk] on [dbo].[Outline]([imageCaptureFk] ASC) INCLUDE (isDeleted)");

            DropIndex("WoundAttribute", "IX_WoundAttribute_AttributeTypeFk");
            // Both WoundAttribute indexes are dropped before either is recreated, and the rebuilt
            // ones also include seriesFk or value alongside isDeleted.
            DropIndex("WoundAttribute", "IX_WoundAttribute_SeriesFk_AttributeTypeFk");
            ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_WoundAttribute_AttributeTypeFk] ON [dbo].[WoundAttribute]([attributeTypeFk] ASC) include ([seriesFk], [value], [isDeleted])");
            ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_WoundAttribute_SeriesFk_AttributeTypeFk] ON [dbo].[WoundAttribute]([seriesFk] ASC, [attributeTypeFk] ASC) INCLUDE ([value], [isDeleted])");
        }

        private void UpdateLoginAttemptLogClientIds()
        {
            // Each update fills only rows whose clientId is still null, mapping method 0, 2 and 3
            // to a fixed client id. Rows with any other method value keep a null clientId.
            ExecuteNonQuery("UPDATE LoginAttemptLog SET clientId = 'silhouette_central' WHERE clientId IS NULL AND method = 0");
            ExecuteNonQuery("UPDATE LoginAttemptLog SET clientId = 'silhouette_connect' WHERE clientId IS NULL AND method = 2");
            ExecuteNonQuery("UPDATE LoginAttemptLog SET clientId = 'silhouette_link' WHERE clientId IS NULL AND method = 3");
            // The method column is dropped only after the three backfills, because they read it;
            // dropping it first would lose the mapping.
            DropColumn("LoginAttemptLog", "method", "dbo");
        }

        private void RemovePatientNotesAndSystemAssessmentsFromRoleAssessmentTypes()
        {
            // Removes every role-to-assessment-type link whose assessment type has type 0 or 3,
            // while the assessment types themselves stay.
            ExecuteNonQuery("DELETE raType FROM dbo.RoleAssessmentType raType INNER JOIN dbo.AssessmentType aType ON raType.assessmentTypeFk = aType.Id WHERE aType.type = 0 or aType.type = 3");
        }

        /// <summary>
        /// Inserts the configuration settings used to configure the resizing of 2D mobile uploads
        /// </summary>
        private void Insert2DMobileImageResizingConfigurationSetting()
        {
            // The threshold is written as text and evaluates to 3145728 (3 × 1048576). syncAllowed
            // is 0 for both resize settings.
            ExecuteNonQuery($"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('2d-mobile.upload-image-resize.{"client-size-threshold"}', '{3 * 1048576}', 0)");
            ExecuteNonQuery($"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('2d-mobile.upload-image-resize.{"max-pixel-count"}', '{string.Empty}', 0)");
        }

        /// <summary>
        /// Adds a new ImageType to the ImageFormat table for Mobile 2D images
        /// </summary>
        private void AddM2DImageFormat()
        {
            // Adds one row with a fixed id and format 5, with tracing and bucket display on and
            // laser detection off.
            ExecuteNonQuery(@"INSERT INTO dbo.ImageFormat (id, format, description, allowTracing, hasLaserDetection, showInBucket)
                                  VALUES ('2f63cd64-0bc4-47f2-80f7-f2450adc0ecb', 5, 'Scaled Image', 1, 0, 1);");
        }

        /// <summary>
        /// Creates the Mobile2DImageData table
        /// </summary>
        private void CreateMobile2DImageDataTable()
        {
            // The SQL comes from an embedded resource, so this string must match the script's
            // manifest resource name exactly, namespace included.
            const string createScriptResource = "Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V300_to_V310_CreateMobile2DImageDataTable.sql";
            ExecuteScriptResource(createScriptResource);
        }

        private void UpdateAuditLogActionTable()
        {
            const string createScriptResource = "Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V300_to_V310_UpdateAuditLogActionTable.sql";
            ExecuteScriptResource(createScriptResource);
        }

        private void DetectedFiducialTableChanges()
        {
            // The old foreign key is dropped first, because the update below rewrites the column
            // to image capture ids, which would not satisfy a key that points at
            // SurfaceModelImageSet.
            DropConstraint("SurfaceModelDetectedFiducial", "FK_SurfaceModelDetectedFiducial_SurfaceModelImageSet", tableSchema: "dbo");
            // Repoints each fiducial from its image set to that set's main image: a fiducial whose
            // set S has mainImageFk M ends up holding M.
            ExecuteNonQuery(
            @"update f
                                set surfaceModelImageSetFk = s.mainImageFk
                               from SurfaceModelImageSet s
		                                inner join SurfaceModelDetectedFiducial f on f.surfaceModelImageSetFk = s.id");

            RenameTableAndConstraints("SurfaceModelDetectedFiducial", "DetectedFiducial");
            RenameColumnAndConstraints("DetectedFiducial", "surfaceModelImageSetFk", "imageCaptureFk");
            // The new foreign key is added only after the rename, when every value in
            // imageCaptureFk is expected to be an ImageCapture id.
            ExecuteNonQuery("ALTER TABLE dbo.DetectedFiducial ADD CONSTRAINT FK_DetectedFiducial_ImageCapture FOREIGN KEY(imageCaptureFk) REFERENCES dbo.ImageCapture (id)");
            // Renames the old index on the fiducial table so its name matches the new table and
            // column names.
            ExecuteNonQuery("EXEC sp_rename N'dbo.DetectedFiducial.IX_SurfaceModelDetectedFiducial_SurfaceModelImageSetFk', N'IX_DetectedFiducial_ImageCaptureFk', N'INDEX'");
        }

        /// <summary>
        /// Inserts the configuration settings used for the fiducial detection algorithm
        /// </summary>
        private void InsertFiducialDetectionConfiguration()
        {
            // Both detection bounds are stored as text and, unlike the resize settings, have
            // syncAllowed set to 1.
            ExecuteNonQuery($"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('2d-mobile.processing.{"fiducial-diameter-uv-min"}', '{"0.0124"}', 1)");
            ExecuteNonQuery($"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('2d-mobile.processing.{"fiducial-diameter-uv-max"}', '{"0.2356"}', 1)");
        }

        /// <summary>
        /// Adds a default fiducial type per user to StaffUserSettings
        /// </summary>
        private void AddUserDefaultFiducial()
        {
            // The column has to exist before the constraint below can reference it. The constraint
            // links it to FiducialType ids.
            CreateColumn("StaffUserSettings", "defaultFiducialTypeFk", "uniqueidentifier");
            ExecuteScript("ALTER TABLE dbo.StaffUserSettings ADD CONSTRAINT FK__StaffUserSettings__defaultFiducialTypeFk FOREIGN KEY (defaultFiducialTypeFk) REFERENCES dbo.FiducialType (id)");
        }

        /// <summary>
        /// Rename StaffGroup table to Role
        /// </summary>
        private void RenameStaffGroupTable()
        {
            // All five tables are renamed before any column, because the RenameColumn calls below
            // address the tables by their new names.
            RenameTableAndConstraints("StaffGroup", "Role");
            RenameTableAndConstraints("StaffGroupAssessmentType", "RoleAssessmentType");
            RenameTableAndConstraints("StaffGroupAssignableRoles", "RoleAssignableRoles");
            RenameTableAndConstraints("StaffUserStaffGroup", "StaffUserRole");
            RenameTableAndConstraints("ExternalAuthenticationProviderStaffGroupKey", "ExternalAuthenticationProviderRoleKey");

            RenameColumn("RoleAssignableRoles", "staffGroupFk", "roleFk");
            RenameColumn("RoleAssessmentType", "staffGroupFk", "roleFk");
            RenameColumn("StaffUserRole", "staffGroupFk", "roleFk");
            RenameColumn("ExternalAuthenticationProviderRoleKey", "staffGroupFk", "roleFk");
        }

        /// <summary>
        /// Renames some database columns used for fiducial information
        /// </summary>
        private void RenameFiducialTypeColumns()
        {
            // The column is altered while it still has its old name, modelNumber, so this call
            // must come before the rename to supplierDescription.
            AlterColumn("FiducialType", "modelNumber", "nvarchar(500)", false);
            RenameColumn("FiducialType", "manufacturer", "brand");
            RenameColumn("FiducialType", "additionalInformation", "purchasingDetails");
            RenameColumn("FiducialType", "modelNumber", "supplierDescription");
            // Drops the index on shortName with raw SQL rather than the DropIndex helper.
            ExecuteNonQuery("DROP INDEX UX_FiducialType_shortName ON dbo.FiducialType");
        }

        /// <summary>
        /// Fix slug names that are over the character limit
        /// </summary>
        private void TruncateSlugName()
        {
            // Cuts any slug longer than 50 characters down to its first 50. This can make two
            // slugs identical, which the loop below then resolves.
            ExecuteNonQuery("UPDATE AssessmentType SET slug = LEFT(slug, 50) WHERE LEN(slug) > 50");

            // Returns one row per slug that is shared by more than one assessment type, whether
            // the slugs were duplicates before truncation or became duplicates through it.
            var existingSlugs = ExecuteQuery("SELECT slug FROM assessmenttype GROUP BY slug HAVING COUNT(id) > 1");

            foreach (var slugEntry in existingSlugs)
            {
                var slug = (string)slugEntry[0];

                var idsWithSameSlug = ExecuteQuery(
                    "SELECT id FROM AssessmentType WHERE slug = @slug ORDER BY id",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "slug", slug }
                    });

                // The counter restarts for each duplicated slug, and every row in the group gets a
                // suffix, including the first: two rows sharing "abc" become "abc-1" and "abc-2",
                // numbered in id order.
                var visitIdx = 0;
                foreach (var idRow in idsWithSameSlug)
                {
                    var id = (Guid)idRow[0];
                    var newSlug = $"{slug}-{++visitIdx}";

                    ExecuteNonQuery(
                        "UPDATE AssessmentType SET slug = @slug WHERE id = @id",
                        new System.Collections.Generic.Dictionary<string, object>
                        {
                            { "slug", newSlug },
                            { "id", id }
                        });
                }
            }

            // Widening the column to nvarchar(64) leaves room beyond the 50-character cut for the
            // "-n" suffixes added above.
            AlterColumn("AssessmentType", "slug", "nvarchar(64)", true);
        }

        private void InsertAllowCapturesFromNonMobileBrowserConfiguration()
        {
            // The name and value go in as parameters, and the value is stored as the text "false"
            // with syncAllowed 0.
            ExecuteNonQuery(
                @"INSERT INTO dbo.[Configuration] ( [name], [value], syncAllowed ) VALUES ( @name, @value, 0 )",
                new System.Collections.Generic.Dictionary<string, object>()
                {
                    { "@name", "mobile-capture.allow-captures-from-non-mobile-browsers" },
                    { "@value", "false" }
                });
        }
    }
}
