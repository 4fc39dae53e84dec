/*
 * Defines the schema upgrade steps that take the base database schema from 13.0 to 20.0, one class
 * per step. Each class's attribute gives its source and target version, and each target equals the
 * next class's source, so the steps form one unbroken chain. Steps up to 17.x call an embedded SQL
 * script, a matching helper's Run, or both, and then return GetUpgradedSchemaVersion. The 19.0 to
 * 20.0 step does its work inline: a fixed sequence of private methods adds columns and tables,
 * moves view-log patients into a link table, and re-points image captures from series to wound
 * attributes. Some of these methods branch on IsServer or IsClient.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation;
using Silhouette.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// Runs the embedded script before the helper, so the helper's Run sees the tables and columns
    /// that the script has already changed.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "13.0", UpgradedSchemaVersion = "14.0")]
    internal class V130_to_V140 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            // The argument is the full manifest name of an embedded resource, so renaming or
            // moving the .sql file means changing this string to match.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V130_to_V140.sql");
            var upgrade = new V130_V140_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// Same pattern as the previous step: the script runs first, then the helper, then the new
    /// version is reported.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "14.0", UpgradedSchemaVersion = "15.0")]
    internal class V140_to_V150 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V140_to_V150.sql");
            var upgrade = new V140_V150_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// From this step on, no script runs here, and all schema work for the step happens inside the
    /// helper's Run.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "15.0", UpgradedSchemaVersion = "16.0")]
    internal class V150_to_V160 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V150_V160_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.0", UpgradedSchemaVersion = "16.1")]
    internal class V160_to_V161 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V160_V161_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.1", UpgradedSchemaVersion = "16.2")]
    internal class V161_to_V162 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V161_V162_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.2", UpgradedSchemaVersion = "16.3")]
    internal class V162_to_V163 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V162_V163_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.3", UpgradedSchemaVersion = "16.4")]
    internal class V163_to_V164 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V163_V164_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.4", UpgradedSchemaVersion = "16.5")]
    internal class V164_to_V165 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V164_V165_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.5", UpgradedSchemaVersion = "16.6")]
    internal class V165_to_V166 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V165_V166_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.6", UpgradedSchemaVersion = "16.7")]
    internal class V166_to_V167 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V166_V167_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// Changes nothing in the schema and only reports the upgraded version, so the chain can move
    /// from 16.7 to 16.8 with no gap.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.7", UpgradedSchemaVersion = "16.8")]
    internal class V167_to_V168 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// Also a version bump only, with no database work.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.8", UpgradedSchemaVersion = "16.9")]
    internal class V168_to_V169 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "16.9", UpgradedSchemaVersion = "17.0")]
    internal class V169_to_V170 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V169_V170_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.0", UpgradedSchemaVersion = "17.1")]
    internal class V170_to_V171 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V170_V171_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.1", UpgradedSchemaVersion = "17.2")]
    internal class V171_to_V172 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V171_V172_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.2", UpgradedSchemaVersion = "17.3")]
    internal class V172_to_V173 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V172_V173_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// Besides the upgrade itself, this step answers the missing-precondition query through its
    /// helper.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.3", UpgradedSchemaVersion = "17.4")]
    internal class V173_to_V174 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V173_V174_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Builds a new helper instance rather than reusing the one from OnUpgrade, so the two
        /// calls share no helper state.
        /// </summary>
        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            var upgrade = new V173_V174_Upgrades(this);
            return upgrade.OnMissingUpgradePrecondition();
        }
    }

    [DatabaseUpgradeItem(OriginalSchemaVersion = "17.4", UpgradedSchemaVersion = "18.0")]
    internal class V174_to_V180 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V174_V180_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }
    }

    /// <summary>
    /// Like the 17.3 step, this step overrides the precondition hook, but its helper method here is
    /// named MissingUpgradePrecondition.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "18.0", UpgradedSchemaVersion = "19.0")]
    internal class V180_to_V190 : DatabaseUpgradeItem
    {
        protected override System.Version OnUpgrade()
        {
            var upgrade = new V180_V190_Upgrades(this);
            upgrade.Run();
            return GetUpgradedSchemaVersion();
        }

        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            var upgrade = new V180_V190_Upgrades(this);
            return upgrade.MissingUpgradePrecondition();
        }
    }

    /// <summary>
    /// Carries two attributes for the same version pair, the second with IsConnect = true, so one
    /// class serves both variants; the methods below use IsServer and IsClient to decide what runs
    /// on each.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "19.0", UpgradedSchemaVersion = "20.0")]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "19.0", UpgradedSchemaVersion = "20.0", IsConnect = true)]
    internal class V190_to_V200 : DatabaseUpgradeItem
    {
        /// <summary>
        /// The order matters. The ViewLogPatient table must exist before MigrateViewLogRecords
        /// copies rows into it and drops ViewLog's patient column, and
        /// LinkImageCapturesToWoundAttributes must add woundAttributeFk before AddForeignKeyIndexes
        /// indexes that column.
        /// </summary>
        protected override System.Version OnUpgrade()
        {
            this.CreateSeriesExportTables();
            this.AddExportColumnsToAttributeTypeTable();

            this.AddActivityTypeColumnToViewLog();
            this.CreateViewLogPatientTable();
            this.MigrateViewLogRecords();
            this.CreateSeriesExportStoredProcedure();

            this.UpdateNTextColumnsToVarChar();
            this.LinkImageCapturesToWoundAttributes();
            this.AddForeignKeyIndexes();

            this.CreateAutoEmailTablesOnConnect();

            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Runs only when IsServer is false. It reuses the 17.4 to 18.0 auto-email script and then
        /// adds three nullable retry columns to Email, so existing Email rows need no values.
        /// </summary>
        private void CreateAutoEmailTablesOnConnect()
        {
            if (!this.IsServer)
            {
                this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V174_to_V180_CreateAutoEmailTables.sql");
                this.ExecuteNonQuery("ALTER TABLE Email ADD retryFrequency INT NULL");
                this.ExecuteNonQuery("ALTER TABLE Email ADD nextRetryDate DATETIME NULL");
                this.ExecuteNonQuery("ALTER TABLE Email ADD lastRetryDate DATETIME NULL");
            }
        }

        private void CreateSeriesExportStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V190_to_V200_CreateSeriesExportStoredProcedure.sql");
        }

        private void CreateSeriesExportTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V190_to_V200_CreateSeriesExportTables.sql");
        }

        /// <summary>
        /// export is added as NOT NULL with a default of 1, so existing attribute types start out
        /// exported. exportName is added as nullable, filled in two passes, and then tightened to
        /// NOT NULL.
        /// </summary>
        private void AddExportColumnsToAttributeTypeTable()
        {
            this.ExecuteNonQuery("ALTER TABLE [dbo].[AttributeType] ADD [export] bit NOT NULL DEFAULT((1))");
            this.ExecuteNonQuery("ALTER TABLE [dbo].[AttributeType] ADD [exportName] nvarchar(256) NULL");

            // First pass, for types with a non-empty unit: set "Wound", type "Area" and unit "cm"
            // give "Wound - Area (cm)".
            this.ExecuteNonQuery(@"UPDATE attributetype
                                 SET attributetype.exportName = CONCAT(attributeset.name, ' - ', attributetype.name, ' (', attributetype.unitString, ')')
                                 FROM AttributeType AS attributetype
                                 INNER JOIN AttributeSet AS attributeset ON attributeset.id = attributetype.attributeSetFk
                                 WHERE attributetype.exportName IS NULL and attributetype.unitString is not null and attributetype.unitString <> ''");

            // Second pass fills only the rows still null, that is the types without a unit, as
            // "Set - Type", for example "Wound - Area".
            this.ExecuteNonQuery(@"UPDATE attributetype
                                 SET attributetype.exportName = CONCAT(attributeset.name, ' - ', attributetype.name)
                                 FROM AttributeType AS attributetype
                                 INNER JOIN AttributeSet AS attributeset ON attributeset.id = attributetype.attributeSetFk
                                 WHERE attributetype.exportName IS NULL");

            // Both passes use an INNER JOIN, so this ALTER succeeds only if every AttributeType
            // row has a matching AttributeSet and was filled by one of them.
            this.ExecuteNonQuery("ALTER TABLE [dbo].[AttributeType] ALTER COLUMN [exportName] nvarchar(256) NOT NULL");
        }

        /// <summary>
        /// Adds a nullable foreign key from ImageCapture to WoundAttribute and builds a temporary
        /// index that matches the per-row lookup's series and attribute-type filter. It then fills
        /// the key, drops the temporary index, and finally removes ImageCapture's old series link.
        /// </summary>
        private void LinkImageCapturesToWoundAttributes()
        {
            Log.Info("Linking ImageCaptures to WoundAttribute");
            ExecuteNonQuery("ALTER TABLE ImageCapture ADD woundAttributeFk uniqueidentifier NULL");
            ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT FK_ImageCapture_WoundAttribute FOREIGN KEY (woundAttributeFk) REFERENCES WoundAttribute(id) ON UPDATE NO ACTION ON DELETE NO ACTION");

            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_WoundAttribute_ImageCaptureUpgradeIndex] ON [dbo].[WoundAttribute]([seriesFk] ASC, [attributeTypeFk] ASC) include ([value], [isDeleted], [id])");

            SetWoundAttributeOnImageCaptureRows();

            DropIndex("WoundAttribute", "IX_WoundAttribute_ImageCaptureUpgradeIndex");

            // The index and the foreign key on SeriesFk are dropped before the column, because SQL
            // Server refuses to drop a column that an index or constraint still references.
            DropIndex("ImageCapture", "IX_ImageCapture_SeriesFk");
            DropConstraint("ImageCapture", "FK_ImageCapture_Series");
            DropColumn("ImageCapture", "SeriesFk");
        }

        /// <summary>
        /// Must run after LinkImageCapturesToWoundAttributes, because
        /// IX_ImageCapture_WoundAttributeFk needs the woundAttributeFk column that method adds.
        /// </summary>
        private void AddForeignKeyIndexes()
        {
            Log.Info("Adding ImageCapture indexes");            
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_ImageCapture_PatientFk] ON [dbo].[ImageCapture]([patientFk] ASC)");
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_ImageCapture_WoundAttributeFk] ON [dbo].[ImageCapture]([woundAttributeFk] ASC)");

            Log.Info("Adding Series indexes");            
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_Series_Date] ON [dbo].[Series]([date] ASC)"); // for series sorting
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_Series_PatientFk] ON [dbo].[Series]([patientFk] ASC)"); // For series clone/copy
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_Series_AssessmentTypeFk] ON [dbo].[Series]([assessmentTypeFk] ASC)"); // For Legacy assessment type deletion

            Log.Info("Adding WoundAttribute indexes");            
            // The filtered indexes cover only rows where isDeleted = 0, so queries get this index
            // only when they filter on the same condition.
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_WoundAttribute_AttributeTypeFk] ON [dbo].[WoundAttribute]([attributeTypeFk] ASC) include ([seriesFk], [value]) where (isDeleted = 0)");
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_WoundAttribute_SeriesFk_AttributeTypeFk] ON [dbo].[WoundAttribute]([seriesFk] ASC, [attributeTypeFk] ASC) include ([value]) where (isDeleted = 0)"); // For edit/rename/delete assessment feature

            Log.Info("Adding PatientAttribute indexes");            
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_PatientAttribute_AttributeTypeFk] ON [dbo].[PatientAttribute]([attributeTypeFk] ASC) include ([value]) where (isDeleted = 0)"); // For edit/rename/delete patient attribute feature
            // The existing index is dropped first because creating an index under a name already
            // in use on the table fails. It is then rebuilt with attributeTypeFk as a second key
            // column.
            ExecuteNonQuery("DROP INDEX [IX_PatientAttribute_PatientFk] ON [dbo].[PatientAttribute]");
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_PatientAttribute_PatientFk] ON [dbo].[PatientAttribute]([PatientFk] ASC, [attributeTypeFk] ASC) include ([value]) where (isDeleted = 0)"); // For Import feature, adds filtered includes and changes index to have attributeTypeFk

            ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_Ruler_ImageCaptureFk] ON [dbo].[Ruler]([imageCaptureFk] ASC)");
        }

        /// <summary>
        /// For each image capture that has a series, finds the wound attributes in that series
        /// whose attribute type has the given data type and whose value contains the capture's id.
        /// One match is linked; several matches stop the upgrade with an exception. No match is
        /// retried with deleted wound attributes when the capture itself is deleted, and raises an
        /// exception otherwise.
        /// </summary>
        private void SetWoundAttributeOnImageCaptureRows()
        {
            var imageCaptureRows = this.ExecuteQuery("select id, seriesFk, isDeleted from imagecapture where seriesFk is not null");

            foreach (var imageCaptureRow in imageCaptureRows)
            {
                // The row positions 0, 1 and 2 follow the column order of the select above.
                var imageCaptureId = (System.Guid)imageCaptureRow[0];
                var seriesId = (System.Guid)imageCaptureRow[1];
                var isDeleted = (bool)imageCaptureRow[2];

                // valueSearch wraps the lowercase "D" format of the Guid, 36 characters with
                // hyphens, in % signs, so LIKE matches the id anywhere inside the value text.
                var parameters = new Dictionary<string, object>
                {
                    { "@seriesId", seriesId },
                    { "@imageDataType", 1004 },
                    { "@valueSearch", "%" + imageCaptureId.ToString().ToLowerInvariant() + "%" },
                    { "@includeDeleted", false }
                };

                const string queryString = "select wa.id, wa.value, wa.isdeleted from woundattribute wa inner join attributetype att on wa.attributeTypeFk = att.id where wa.seriesFk = @seriesId and att.dataType = @imageDataType and (@includeDeleted = 1 or wa.isdeleted = 0) and value like @valueSearch";
                var woundAttributeRows = this.ExecuteQuery(queryString, parameters);

                // Exactly one live match is the only case that links without a retry.
                if (woundAttributeRows.Length == 1)
                {
                    var woundAttributeId = (System.Guid)woundAttributeRows.Single()[0];
                    SetWoundAttributeOnImageCapture(imageCaptureId, woundAttributeId);
                }
                else if (woundAttributeRows.Length > 1)
                {
                    // The message lists every matching wound attribute id, joined by commas, so
                    // the duplicate links can be found and fixed before the upgrade is rerun.
                    var woundAttributeIdsStrings = woundAttributeRows.Select(waRow => ((System.Guid)waRow[0]).ToString()).ToArray();
                    throw new System.ApplicationException(string.Format("Image capture {0} is linked to multiple wound notes ({1}). Please fix so this is only linked to a single wound note.", imageCaptureId, string.Join(",", woundAttributeIdsStrings)));                    
                }
                else if (isDeleted)
                {
                    // The image capture we're trying to find a parent wound attribute for is deleted
                    // and this deleted image capture may not have a wound attribute that is still 
                    // linked to it, so try finding an un-deleted wound attribute that has this image 
                    // capture id as its value and if there is just one, then we'll select that as 
                    // the parent for this image capture.
                    parameters["@includeDeleted"] = true;
                    // The same query and parameters are run again, with only includeDeleted
                    // changed to true.
                    woundAttributeRows = this.ExecuteQuery(queryString, parameters);

                    if (woundAttributeRows.Any())
                    {
                        // With no ORDER BY, which row comes first among several matches is up to
                        // the database. If nothing matches, the deleted capture is left with a
                        // null woundAttributeFk and no error is raised.
                        var woundAttributeId = (System.Guid)woundAttributeRows.First()[0];
                        SetWoundAttributeOnImageCapture(imageCaptureId, woundAttributeId);
                    }
                }
                else
                {
                // A live capture with no matching wound attribute ends the whole upgrade.
                throw new System.ApplicationException(string.Format("Unable to find wound attribute for image {0}.", imageCaptureId));
            }
        }
        }

        /// <summary>
        /// Writes the link for one capture, passing both ids as parameters rather than building
        /// them into the SQL text.
        /// </summary>
        private void SetWoundAttributeOnImageCapture(System.Guid imageCaptureId, System.Guid woundAttributeId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@woundAttributeId", woundAttributeId },
                { "@imageId", imageCaptureId }
            };
            ExecuteNonQuery("update imagecapture set woundAttributeFk = @woundAttributeId where id = @imageId", parameters);
        }

        private void AddActivityTypeColumnToViewLog()
        {
            // The ColumnExists guard makes this method skip its work if the column is already
            // there.
            if (!ColumnExists("ViewLog", "activityType"))
            {
                // In SQL Server, adding a nullable column with a default leaves existing rows
                // NULL, which is why the UPDATE below fills them before the column becomes NOT
                // NULL.
                this.ExecuteNonQuery("ALTER TABLE [dbo].[ViewLog] ADD [activityType] [int] NULL CONSTRAINT [DF_ViewLog_activityType] DEFAULT ((0))");
                this.ExecuteNonQuery("UPDATE [dbo].[ViewLog] SET [activityType] = 0 WHERE [activityType] IS NULL");
                this.ExecuteNonQuery("ALTER TABLE [dbo].[ViewLog] ALTER COLUMN [activityType] [int] NOT NULL");
            }
        }

        private void CreateViewLogPatientTable()
        {
            this.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V190_to_V200_CreateViewLogPatientTable.sql");
        }

        /// <summary>
        /// Copies each ViewLog's patientFk, paired with that ViewLog's id, into ViewLogPatient. The
        /// copy has to happen before the constraint and then the column are dropped, or the patient
        /// links would be lost.
        /// </summary>
        private void MigrateViewLogRecords()
        {
            this.ExecuteNonQuery(@"INSERT INTO [dbo].[ViewLogPatient] (patientFk, viewLogFk)
                             SELECT patientFk, id FROM [dbo].[ViewLog]");
            this.DropConstraint("ViewLog", "FK_ViewLog_Patient");
            this.DropColumn("ViewLog", "patientFK");
        }

        /// <summary>
        /// Runs only when IsClient is true, and changes both attribute value columns to
        /// nvarchar(max) NOT NULL.
        /// </summary>
        private void UpdateNTextColumnsToVarChar()
        {
            if (this.IsClient)
            {
                this.ExecuteNonQuery("ALTER TABLE [dbo].[PatientAttribute] ALTER COLUMN [value] nvarchar(max) NOT NULL");
                this.ExecuteNonQuery("ALTER TABLE [dbo].[WoundAttribute] ALTER COLUMN [value] nvarchar(max) NOT NULL");
            }
        }
    }
}
