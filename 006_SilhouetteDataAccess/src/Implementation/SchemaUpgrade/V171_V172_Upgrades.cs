/*
 * Moves the application database schema and its data forward one step. Every method works through
 * the shared DatabaseUpgradeItem context, which runs SQL, drops database objects and opens the
 * organisation settings XML. Run is the only entry point and calls the private steps in a fixed
 * order: old features are dropped, studies and series-wound links are folded into Series,
 * assessment types are introduced, image tables are rekeyed and renamed, and staff group rights
 * are rebuilt last. Many steps read a table or column that a later step drops, so the call order
 * in Run is part of the correctness. Steps for SQL Server only are gated on ctx.IsServer, and some
 * seed rows are written only when ctx.IsCreatingNewDatabase is set.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlServerCe;
    using System.IO;

    using log4net;

    using Framework;
    using Silhouette.Common.Util;

    /// <summary>
    /// Holds no state beyond the context and the logger. Running Run twice on one database would
    /// fail at the first ALTER that adds a column or constraint which already exists.
    /// </summary>
    internal class V171_V172_Upgrades
    {
        /// <summary>
        /// Class-wide logger, used for the debug note when a deleted series has no SeriesWound row
        /// and for the warning when the settings XML cannot be found.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(V171_V172_Upgrades));

        /// <summary>
        /// Upgrade context shared by every step. It runs queries and non-queries, drops
        /// constraints, indexes, columns, defaults and tables, reports IsServer and
        /// IsCreatingNewDatabase, and gives access to the organisation settings document and
        /// DataRootDirectory.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;

        /// <summary>
        /// Only stores the context; no database work happens until Run is called.
        /// </summary>
        public V171_V172_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Executes every step in sequence on the same context. An exception from any step, such as
        /// the ApplicationException raised for series without a usable wound link, stops all later
        /// steps.
        /// </summary>
        public void Run()
        {
            // SQL Server only. The two session options are turned on before the ALTER, so the
            // unique constraint on EnvironmentVariable.name is created under them. The ALTER fails
            // if two existing rows already share a name.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("SET ANSI_NULLS ON");
                ctx.ExecuteNonQuery("SET QUOTED_IDENTIFIER ON");
                ctx.ExecuteNonQuery("ALTER TABLE EnvironmentVariable ADD CONSTRAINT AK_EnvironmentVariable_name UNIQUE(name)");
            }

            // The feature removals come first, so later steps no longer see the dropped export,
            // protocol, data link and report tables or the Series.protocolFk column.
            RemoveDatabaseExportFunctionality();
            RemoveProtocolEngineFunctionality();
            RemoveDataLinkFunctionality();
            RemovePopulationReportFunctionality();
            // Must come before AddAssessmentTypes, because the demographic inserts in
            // MakePatientsAnAssessmentType write AttributeType.fieldWidth, and that column exists
            // only after this call.
            UpdateAttributeTypes();
            // AddPatientKeyToSeriesTable, RemoveSeriesWoundTable and AddAssessmentTypes all read
            // Study, for patientFk, for the wound fallback and for the visit series. They must
            // therefore stay ahead of RemoveStudyTables.
            AddPatientKeyToSeriesTable();
            RemoveSeriesWoundTable();
            AddAssessmentTypes();
            RemoveStudyTables();
            RemoveVisitNotesChanged();
            // The unique variableName index is built only after the demographic attribute types
            // are inserted, so every variableName in AttributeType must be distinct by this point
            // or the index creation fails.
            UpdateAttributeTypeTable();
            UpdateAttributeSetValidation();
            UpdateSoftwareVersionTable();
            // Must run before AddWoundGraphTable. On a new database the default graphs reference
            // the attribute type inserted here, and WoundGraph has a foreign key to AttributeType.
            AddDefaultImageCaptureFields();
            AddWoundGraphTable();
            // Setting the staff group live here puts it in the isDeleted = 0 set that the rights
            // mapping at the end of Run iterates.
            SwitchOnGaltetecImporterStaffGroup();
            // Must precede ChangePerimeterColumn, which alters the Outline table that exists only
            // after the BoundryFragment rename inside this call.
            RemoveAndRenameTables();
            ChangePerimeterColumn();
            // Relies on Series.patientFk, added by AddPatientKeyToSeriesTable, to fill the new
            // ImageCapture.patientFk.
            RemoveRawImage();
            AddFormatToImageCaptureTable();
            RemoveCameraTable();
            // Adds the woundRights and assessmentRights columns, which UpgradeStaffGroupRights
            // later sets bits in.
            UpdateStaffGroupTable();

            // The embedded note-changes script runs only when building a new database, and it sees
            // the schema as changed by every preceding step.
            if (ctx.IsCreatingNewDatabase)
            {
                ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.General.Default_Note_Changes.sql");
            }

            // This assessment script runs on SQL Server only, after the AssessmentType tables
            // exist and before the rights mapping. Any live assessment types it adds therefore
            // also receive StaffGroupAssessmentType rows.
            if (ctx.IsServer)
            {
                ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.General.Silhouette_Lite_Assessment.sql");
            }

            // Leave the rights updates until after all the other schema changes.
            // The StaffGroup, StaffGroupAssessmentType and StaffGroupReportPermission may be in a transient state.
            UpgradeStaffGroupRights();
            MapStaffGroupReportPermissions();
            // Runs after UpgradeStaffGroupRights and MapStaffGroupReportPermissions, so the
            // assessmentRights value copied into each StaffGroupAssessmentType row already
            // includes bits 1, 2 and 8 where they apply.
            MapAssessmentTypesToStaffGroups();

            // The touch Id setting needs to be put near the end as there is validation logic to check touch Id can be enabled.
            // This needs to be after changes to the Staff group, medic user and barcodes.
            EnableTouchIdOrganisationSetting();

            // Clearing the retired bits must come last. UpgradeStaffGroupRights reads
            // patientRights bits 64, 128 and 4096 to derive assessment rights, and clearing them
            // earlier would lose those grants.
            RemoveRightsFromStaffGroups();
        }

        /// <summary>
        /// Replaces the CalibrationCheck link to Camera with a copied serial number. It then
        /// removes both foreign key columns that pointed at Camera, and finally the Camera table
        /// itself.
        /// </summary>
        private void RemoveCameraTable()
        {
            //Add cameraSerial properties to calibration and imagecapture tables
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ADD cameraSerial NVARCHAR(255) NULL");

            // Each row gives the camera id in column 0 and its serial number in column 1. One
            // UPDATE per camera copies the serial onto every calibration check that referenced it,
            // and checks with no camera keep cameraSerial NULL.
            var cameras = ctx.ExecuteQuery("SELECT id, serialNumber FROM Camera");
            foreach (var camera in cameras)
            {
                ctx.ExecuteQuery("UPDATE CalibrationCheck SET cameraSerial = @serialNumber WHERE cameraFk = @cameraId", new Dictionary<string, object>
                    {
                        { "@cameraId", (Guid)camera[0] },
                        { "@serialNumber", (string)camera[1] }
                    });
            }

            //we require open transaction due to alter table statements - currently in Silhouette.DataAccess only legacy
            //migration code explicitly opens the transaction
            ctx.DropConstraint("CalibrationCheck", "FK_CalibrationCheck_Camera", "dbo");
            // Each foreign key constraint is dropped before its column, because a column still
            // referenced by a constraint cannot be dropped.
            ctx.DropColumn("CalibrationCheck", "cameraFK", "dbo");

            ctx.DropConstraint("ImageCapture", "FK_ImageCapture_Camera", "dbo");
            ctx.DropColumn("ImageCapture", "cameraFK", "dbo");

            // Camera can be dropped only once neither CalibrationCheck nor ImageCapture still has
            // a foreign key to it.
            ctx.DropTable("Camera", "dbo");
        }

        /// <summary>
        /// The column is added nullable, back-filled with 0 and then made NOT NULL. Adding it as
        /// NOT NULL without a default in one statement would fail on a table that already has rows.
        /// </summary>
        private void AddFormatToImageCaptureTable()
        {
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD format INT NULL");
            ctx.ExecuteNonQuery("UPDATE ImageCapture SET Format = 0 WHERE format IS NULL"); //0 = LEGACY_RGB
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN format INT NOT NULL");
        }

        /// <summary>
        /// Looks up one per-field setting in the organisation settings XML. It falls back to
        /// defaultValue when there is no data root, no settings document or no matching node.
        /// Example: demographic PatientId and attribute Name query
        /// /OrganisationSettings/PatientDemographicSummarySettings/PatientId/Name and return that
        /// element's text.
        /// </summary>
        private string GetDemographicsStringFromXml(string demographic, string attribute, string defaultValue)
        {
            if (ctx.DataRootDirectory == null)
            {
                return defaultValue;
            }

            var xmlDocument = ctx.GetOrganisationSettingsXmlFile();
            if (xmlDocument == null)
            {
                return defaultValue;
            }

            var patientDemographicString = "/OrganisationSettings/PatientDemographicSummarySettings";
            var xpathString = patientDemographicString + "/" + demographic + "/" + attribute;
            var node = xmlDocument.SelectSingleNode(xpathString);

            if (node == null)
            {
                return defaultValue;
            }

            // The text is returned as stored, so an element that exists but is empty yields an
            // empty string rather than the default.
            return node.InnerText;
        }

        /// <summary>
        /// Reuses the string lookup with the default written as "true" or "false", then parses the
        /// result with Convert.ToBoolean. Settings text that Convert.ToBoolean cannot parse raises
        /// FormatException and stops the upgrade.
        /// </summary>
        private bool GetDemographicsBooleanFromXml(string demographic, string attribute, bool defaultValue)
        {
            var value = GetDemographicsStringFromXml(demographic, attribute, defaultValue ? "true" : "false");

            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Inserts one AttributeType row for a patient demographic field. The label, required flag
        /// and visibility come from the settings XML, falling back to the caller's defaults, and
        /// the remaining columns come straight from the arguments. maxValue stays null when the
        /// caller omits it.
        /// </summary>
        private void AddPatientDemographicNoteField(Guid attributeSetFk, int orderIndex, Guid attributeTypeId, string fieldName, string defaultFieldLabel, bool defaultFieldRequired, bool defaultFieldVisible, string variableName, int dataType, int fieldWidth, int? maxValue = null)
        {
            var label = GetDemographicsStringFromXml(fieldName, "Name", defaultFieldLabel);
            var required = GetDemographicsBooleanFromXml(fieldName, "Required", defaultFieldRequired);
            // The XML stores Hidden rather than Visible, so the default is inverted on the way in
            // and the result inverted on the way out. Example: defaultFieldVisible true gives a
            // Hidden default of false, so visible is true; a Hidden element containing true makes
            // visible false.
            var visible = !GetDemographicsBooleanFromXml(fieldName, "Hidden", !defaultFieldVisible);

            ctx.ExecuteNonQuery("INSERT INTO AttributeType (id, name, dataType, attributeSetFk, isRequired, isVisible, orderIndex, variableName, fieldWidth, maxValue) VALUES (@attributeTypeId, @name, @dataType, @attributeSetFk, @required, @visible, @orderIndex, @variableName, @fieldWidth, @maxValue)",
                new Dictionary<string, object>
                    {
                        { "@attributeTypeId", attributeTypeId },
                        { "@name", label },
                        { "@dataType", dataType },
                        { "@attributeSetFk", attributeSetFk },
                        { "@required", required },
                        { "@visible", visible },
                        { "@orderIndex", orderIndex },
                        { "@variableName", variableName },
                        {"@fieldWidth", fieldWidth},
                        {"@maxValue", maxValue}
                    });
        }

        /// <summary>
        /// Turns patient details into an assessment type. First and last names become optional on
        /// Patient, and a Details assessment type is added with orderIndex 0. Three attribute sets,
        /// with headings from the settings XML, are created and linked to an assessment type, and
        /// one AttributeType row is added per demographic field.
        /// </summary>
        private void MakePatientsAnAssessmentType(Guid patientAssessmentTypeId)
        {
            // Making both name columns nullable lets Patient rows exist without these columns
            // being set.
            ctx.ExecuteNonQuery("ALTER TABLE Patient ALTER COLUMN firstName NVARCHAR(128) NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Patient ALTER COLUMN lastName NVARCHAR(128) NULL");

            // The Guid is formatted into the literal in its default hyphenated form, and the
            // enum's integer value fills the type column.
            ctx.ExecuteNonQuery(string.Format("INSERT INTO AssessmentType (id, name, description, type, orderIndex) VALUES ('{0}', 'Details', 'Patient Details', {1}, 0);", patientAssessmentTypeId, (int)Domain.AssessmentType.Type.Patient));

            //Add the extra attribute sets for the patient data
            ctx.ExecuteNonQuery("INSERT INTO AttributeSet (id, name) VALUES ('32DFA864-1171-4BCD-95B3-B194102EA4C3', @heading)", new Dictionary<string, object> { { "@heading", GetDemographicsStringFromXml("DetailsGroupHeading", "Name", "Details") } });
            ctx.ExecuteNonQuery("INSERT INTO AttributeSet (id, name) VALUES ('CAB5DE81-ED58-4646-8E70-45314A3E561F', @heading)", new Dictionary<string, object> { { "@heading", GetDemographicsStringFromXml("AddressGroupHeading", "Name", "Address") } });
            ctx.ExecuteNonQuery("INSERT INTO AttributeSet (id, name) VALUES ('7C266765-E651-4ABE-A4CA-817B4E71969A', @heading)", new Dictionary<string, object> { { "@heading", GetDemographicsStringFromXml("ContactGroupHeading", "Name", "Contact") } });

            // Each link row ties one of the three new attribute sets to the same assessment type
            // id, at orderIndex 0, 1 and 2. The foreign key to AssessmentType requires that id to
            // exist already.
            ctx.ExecuteNonQuery("INSERT INTO AttributeSetAssessmentType (id, attributeSetFk, assessmentTypeFk, orderIndex) VALUES ('5BE74478-8B56-4FEF-8FAB-F330713BD074', '32DFA864-1171-4BCD-95B3-B194102EA4C3', '0B482D93-8013-4D78-A521-CBC2D8E8DED7', 0)");
            ctx.ExecuteNonQuery("INSERT INTO AttributeSetAssessmentType (id, attributeSetFk, assessmentTypeFk, orderIndex) VALUES ('3E641AB9-8E33-494B-9BE0-B215A07EDAA1', 'CAB5DE81-ED58-4646-8E70-45314A3E561F', '0B482D93-8013-4D78-A521-CBC2D8E8DED7', 1)");
            ctx.ExecuteNonQuery("INSERT INTO AttributeSetAssessmentType (id, attributeSetFk, assessmentTypeFk, orderIndex) VALUES ('983EEE81-4893-4317-B7F9-4AED994BE4EB', '7C266765-E651-4ABE-A4CA-817B4E71969A', '0B482D93-8013-4D78-A521-CBC2D8E8DED7', 2)");

            //Add the new attributeTypes from the patient table and the old attributesets
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 0, new System.Guid("0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF"), "PatientId", "Patient ID", true, true, "details_patient_id", (int)DataTypes.AttributeTypeDataType.Text, 2);
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 2, new System.Guid("7996E6FC-CB07-4472-999D-A02979EC3BE2"), "Unit", "Unit", true, true, "details_unit", (int)DataTypes.AttributeTypeDataType.SingleSelectList, 2);
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 2, new System.Guid("3D0AEF97-E856-47C4-A733-BA88E4DCDDAB"), "LastName", "Last Name", true, true, "details_last_name", (int)DataTypes.AttributeTypeDataType.Text, 2, 128);
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 3, new System.Guid("0B532097-80AC-4918-BDAB-B40F51B16188"), "FirstName", "First Name", true, true, "details_first_name", (int)DataTypes.AttributeTypeDataType.Text, 2, 128);
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 4, new System.Guid("5EEB1366-52A0-41A6-9BFB-555D560D9844"), "MiddleName", "Middle Name", false, true, "details_middle_name", (int)DataTypes.AttributeTypeDataType.Text, 2, 128);
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 5, new System.Guid("602CD327-38B9-4B37-BC67-10D2AC8046EA"), "DateOfBirth", "Date of Birth", true, true, "details_date_of_birth", (int)DataTypes.AttributeTypeDataType.Date, 2);
            // Gender gets a list data type, and its two choices are the AttributeLookup rows
            // inserted right after, keyed to this attribute type's id.
            AddPatientDemographicNoteField(new System.Guid("32DFA864-1171-4BCD-95B3-B194102EA4C3"), 6, new System.Guid("24166B5D-7130-4439-A8DE-BAFAAF31EE39"), "Gender", "Gender", true, true, "details_is_female", (int)DataTypes.AttributeTypeDataType.MultiSelectList, 2);
            ctx.ExecuteNonQuery("INSERT INTO  AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('327D043F-98EE-4AD8-9AA5-BEE8440D2B9D', '24166B5D-7130-4439-A8DE-BAFAAF31EE39', 'Male', 0)");
            ctx.ExecuteNonQuery("INSERT INTO  AttributeLookup (id, attributeTypeFk, text, orderIndex)  VALUES ('A7906D0C-9424-4F3F-8083-31A7A02043E7', '24166B5D-7130-4439-A8DE-BAFAAF31EE39', 'Female', 1)");
            // Address fields go into the second attribute set and phone fields into the third. The
            // last argument becomes maxValue, 255 or 50 here.
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 0, new System.Guid("5B12B58F-3FAE-4A86-99A9-7E380850C155"), "StreetAddress", "Street", false, true, "address_street", (int)DataTypes.AttributeTypeDataType.Text, 2, 255);
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 1, new System.Guid("3BF96B00-3DED-4280-976E-F055863DCF61"), "Suburb", "Suburb", false, true, "address_suburb", (int)DataTypes.AttributeTypeDataType.Text, 2, 255);
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 2, new System.Guid("20B81185-B21C-4131-B511-C864404B1F7B"), "City", "City", false, true, "address_city", (int)DataTypes.AttributeTypeDataType.Text, 2, 255);
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 3, new System.Guid("EFF5DF6F-E469-4F6C-AE6E-566217C850DE"), "State", "State", false, true, "address_state", (int)DataTypes.AttributeTypeDataType.Text, 2, 255);
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 4, new System.Guid("71DB4E37-9A55-48C8-A465-F8F8B745300A"), "Postcode", "Postcode", false, true, "address_postcode", (int)DataTypes.AttributeTypeDataType.Text, 2, 50);
            AddPatientDemographicNoteField(new System.Guid("CAB5DE81-ED58-4646-8E70-45314A3E561F"), 4, new System.Guid("AF4CF6EA-4FFF-4B23-9B8D-D453EC66397B"), "Country", "Country", false, true, "address_country", (int)DataTypes.AttributeTypeDataType.Text, 2, 255);
            AddPatientDemographicNoteField(new System.Guid("7C266765-E651-4ABE-A4CA-817B4E71969A"), 0, new System.Guid("1A5CD84F-DAB5-48C9-88C7-10C5C505CA2D"), "HomePhone", "Home Phone", false, true, "contact_home_phone", (int)DataTypes.AttributeTypeDataType.Text, 2, 50);
            AddPatientDemographicNoteField(new System.Guid("7C266765-E651-4ABE-A4CA-817B4E71969A"), 1, new System.Guid("D4DD281F-6875-4EE7-81BA-B4B0F764CF38"), "MobilePhone", "Mobile Phone", false, true, "contact_mobile_phone", (int)DataTypes.AttributeTypeDataType.Text, 2, 50);
            AddPatientDemographicNoteField(new System.Guid("7C266765-E651-4ABE-A4CA-817B4E71969A"), 2, new System.Guid("ECFB8100-63B5-4507-86A9-031506619CFC"), "WorkPhone", "Work Phone", false, true, "contact_work_phone", (int)DataTypes.AttributeTypeDataType.Text, 2, 50);
        }

        /// <summary>
        /// Drops RawImage on SQL Server only. It then gives every ImageCapture a direct patientFk
        /// taken from its series and makes seriesFk optional.
        /// </summary>
        private void RemoveRawImage()
        {
            // Delete raw images.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("DROP TABLE RawImage;");
            }

            // Add patientFk column.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN seriesFk UniqueIdentifier NULL;");
            // patientFk starts NULL and is filled by the join below. Any capture whose seriesFk is
            // NULL or matches no Series row stays NULL, and the NOT NULL change that follows then
            // fails.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD patientFk UniqueIdentifier NULL;");

            // Set the value of Patient FK to the value of the patient FK in the series table.
            ctx.ExecuteNonQuery(@"UPDATE ImageCapture
          SET ImageCapture.patientFk = Series.patientFk
          FROM ImageCapture
          INNER JOIN Series on ImageCapture.seriesFk = Series.id;");

            // Drop nullable, then add foreign key.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN patientFk UniqueIdentifier NOT NULL;");
            // With NO ACTION, a Patient row that still has image captures cannot be deleted until
            // those captures are removed.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT [FK_ImageCapture_Patient] FOREIGN KEY ([patientFk]) REFERENCES [Patient] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");
        }

        /// <summary>
        /// Adds an optional fileHash column of up to 64 characters; existing rows get NULL.
        /// </summary>
        private void UpdateSoftwareVersionTable()
        {
            ctx.ExecuteNonQuery("alter table SoftwareVersion add fileHash nvarchar(64) null");
        }

        /// <summary>
        /// Depends on RemoveAndRenameTables having run, since Outline is the renamed
        /// BoundryFragment. The change fails if any perimeter value is NULL.
        /// </summary>
        private void ChangePerimeterColumn()
        {
            ctx.ExecuteNonQuery("ALTER TABLE Outline ALTER COLUMN perimeter FLOAT NOT NULL;");
        }

        /// <summary>
        /// Re-bases the measurement tables directly on ImageCapture: ShoulderPoints becomes
        /// ImageMetric, BoundryFragment becomes Outline, and the validation bounds move to new
        /// column names. The intermediate image tables are then dropped.
        /// </summary>
        private void RemoveAndRenameTables()
        {
            // Create new ImageMetric table from ShoulderPoints table.
            RenameShoulderPointsToImageMetric();

            // Create new Outline table from BoundryFragment table.
            RenameBoundryFragmentToOutline();

            //Image Capture Validation
            ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureValidation ADD outlineMin INT;");
            // The new columns are added, the old boundary values copied into them, and the old
            // columns dropped, so the data moves to its new names without being lost.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureValidation ADD outlineMax INT;");
            ctx.ExecuteNonQuery("UPDATE ImageCaptureValidation SET outlineMin = boundaryMin;");
            ctx.ExecuteNonQuery("UPDATE ImageCaptureValidation SET outlineMax = boundaryMax;");
            ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureValidation DROP COLUMN boundaryMin;");
            ctx.ExecuteNonQuery("ALTER TABLE ImageCaptureValidation DROP COLUMN boundaryMax;");

            // ImageCapture loses its direct wound link. A capture now reaches its wound through
            // seriesFk and the Series.woundFk that RemoveSeriesWoundTable filled earlier.
            ctx.DropConstraint("ImageCapture", "FK_ImageCapture_Wound", "dbo");
            ctx.DropColumn("ImageCapture", "woundFk", "dbo");



            // These tables are dropped only after both rename helpers have copied imageCaptureFk
            // and removed the foreign keys that pointed at SurfaceImage and DepthImage.
            ctx.DropTable("WoundReferenceImage", "dbo");
            ctx.DropTable("SurfaceImage", "dbo");
            ctx.DropTable("DepthImage", "dbo");
        }

        /// <summary>
        /// Converts BoundryFragment into Outline in place. It gains imageCaptureFk, copied from the
        /// fragment's SurfaceImage, and loses its wound and surface image links. Its key and
        /// defaults are recreated under Outline names, and it is renamed last.
        /// </summary>
        private void RenameBoundryFragmentToOutline()
        {
            // Add column for FK from Outline to ImageCapture.
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD imageCaptureFk UNIQUEIDENTIFIER;");

            // Copy data from SurfaceImage table to set imageCaptureFk.
            ctx.ExecuteNonQuery(@"UPDATE BoundryFragment
          SET BoundryFragment.imageCaptureFk = SurfaceImage.imageCaptureFk
          FROM BoundryFragment
          INNER JOIN SurfaceImage on BoundryFragment.surfaceImageFk = SurfaceImage.id;");

            // Drop nullable, then add foreign key.
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ALTER COLUMN imageCaptureFk UNIQUEIDENTIFIER NOT NULL; ");
            // The new constraint and index already carry Outline names, so they read correctly
            // after the rename. The NOT NULL step above fails for any fragment without a matching
            // SurfaceImage.
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT [FK_Outline_ImageCapture] FOREIGN KEY ([imageCaptureFk]) REFERENCES [ImageCapture] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");
            ctx.ExecuteNonQuery("CREATE INDEX IX_Outline_ImageCaptureFk ON BoundryFragment(imageCaptureFk ASC)");

            // Remove constraints MUST BE IN THIS ORDER
            ctx.DropIndex("BoundryFragment", "IX_BoundryFragment_SurfaceImageFk");
            ctx.DropIndex("BoundryFragment", "IX_BoundryFragment_WoundFk");
            // The indexes on both old foreign key columns go first, then the constraints, then the
            // columns. A column cannot be dropped while an index or constraint still uses it.
            ctx.DropConstraint("BoundryFragment", "FK_BoundryFragment_SurfaceImage", "dbo");
            ctx.DropConstraint("BoundryFragment", "FK_BoundryFragment_Wound", "dbo");
            ctx.DropColumn("BoundryFragment", "surfaceImageFk", "dbo");
            ctx.DropColumn("BoundryFragment", "woundFk", "dbo");
            // SQL Server drops the primary key by its known name. The other branch asks the
            // context to find the constraint on the id column and drop it.
            if (ctx.IsServer)
            {
                ctx.DropConstraint("BoundryFragment", "PK_BoundryFragment", "dbo");
            }
            else
            {
                ctx.FindAndDropConstraint("BoundryFragment", "id");
            }

            // The old defaults are removed so they can be recreated below under DF_Outline names.
            ctx.DropDefault("BoundryFragment", "id");
            ctx.DropDefault("BoundryFragment", "isDeleted");
            ctx.DropDefault("BoundryFragment", "island");
            ctx.DropDefault("BoundryFragment", "modSyncState");
            ctx.DropDefault("BoundryFragment", "serverChangeDate");

            //add constraints MUST BE IN THIS ORDER
            if (ctx.IsServer)
            {
                // Only SQL Server gets a primary key back here. On the other branch the key
                // dropped above is not restored by this method.
                ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT PK_Outline PRIMARY KEY (id)");
            }
            // The defaults give a new id, modSyncState 2, the current server time and 0 for both
            // flags, the same set used for the tables this upgrade creates.
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT DF_Outline_id DEFAULT newid() FOR id");
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT DF_Outline_modSyncState DEFAULT (2) FOR modSyncState");
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT DF_Outline_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT DF_Outline_isDeleted DEFAULT (0) FOR isDeleted");
            ctx.ExecuteNonQuery("ALTER TABLE BoundryFragment ADD CONSTRAINT DF_Outline_island DEFAULT (0) FOR island");

            // Rename table.
            ctx.RenameTable("BoundryFragment", "Outline");
        }

        /// <summary>
        /// Converts ShoulderPoints into ImageMetric the same way as the Outline conversion.
        /// imageCaptureFk is copied through DepthImage, the depth image link is removed, the key
        /// and defaults are recreated under ImageMetric names, and the table is renamed.
        /// </summary>
        private void RenameShoulderPointsToImageMetric()
        {
            // Add column for FK from ImageMetric to ImageCapture.
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD imageCaptureFk UNIQUEIDENTIFIER;");

            // Copy data from DepthImage table to set imageCaptureFk.
            ctx.ExecuteNonQuery(@"UPDATE ShoulderPoints
          SET ShoulderPoints.imageCaptureFk = DepthImage.imageCaptureFk
          FROM ShoulderPoints
          INNER JOIN DepthImage on ShoulderPoints.depthImageFk = DepthImage.id;");

            // Drop nullable, then add foreign key.
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ALTER COLUMN imageCaptureFk UNIQUEIDENTIFIER NOT NULL; ");
            // Any ShoulderPoints row with no matching DepthImage stays NULL after the join, and
            // the NOT NULL change above then fails.
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT [FK_ImageMetric_ImageCapture] FOREIGN KEY ([imageCaptureFk]) REFERENCES [ImageCapture] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");
            ctx.ExecuteNonQuery("CREATE INDEX IX_ImageMetric_ImageCaptureFk ON ShoulderPoints(imageCaptureFk ASC)");

            // Remove constraints and index.  MUST BE IN THIS ORDER.
            ctx.DropIndex("ShoulderPoints", "IX_ShoulderPoints_DepthImageFk");
            // The index has to be gone before the constraint and the column it covers can be
            // dropped.
            ctx.DropConstraint("ShoulderPoints", "FK_ShoulderPoints_DepthImage", "dbo");
            ctx.DropColumn("ShoulderPoints", "depthImageFk", "dbo");
            if (ctx.IsServer)
            {
                ctx.DropConstraint("ShoulderPoints", "PK_ShoulderPoints", "dbo");
            }
            else
            {
                ctx.FindAndDropConstraint("ShoulderPoints", "id");
            }
            // ShoulderPoints has no island column, so four defaults are dropped here, against five
            // for BoundryFragment.
            ctx.DropDefault("ShoulderPoints", "id");
            ctx.DropDefault("ShoulderPoints", "isDeleted");
            ctx.DropDefault("ShoulderPoints", "modSyncState");
            ctx.DropDefault("ShoulderPoints", "serverChangeDate");

            // Add constraints.  MUST BE IN THIS ORDER.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT PK_ImageMetric PRIMARY KEY (id)");
            }

            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT DF_ImageMetric_id DEFAULT newid() FOR id");
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT DF_ImageMetric_modSyncState DEFAULT (2) FOR modSyncState");
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT DF_ImageMetric_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
            ctx.ExecuteNonQuery("ALTER TABLE ShoulderPoints ADD CONSTRAINT DF_ImageMetric_isDeleted DEFAULT (0) FOR isDeleted");

            // The rename is last, so every constraint added before it already carries its
            // ImageMetric name.
            ctx.RenameTable("ShoulderPoints", "ImageMetric");
        }

        /// <summary>
        /// On a new database only, swaps one AttributeType id for another. The row with the id used
        /// in live environments is deleted, and the Wound Images image capture field is inserted
        /// under a new id. Its fieldWidth takes the 0 default added by UpdateAttributeTypes.
        /// </summary>
        private void AddDefaultImageCaptureFields()
        {
            if (ctx.IsCreatingNewDatabase)
            {
                // Remove duplicate GUID.  This GUID is used in live environments, but not in the default database.
                ctx.ExecuteNonQuery("DELETE FROM AttributeType WHERE id = 'dc17d4dd-7ca6-129c-4905-266670e9d176';");
                ctx.ExecuteNonQuery("INSERT INTO AttributeType (id, name, dataType, attributeSetFk, isRequired, isVisible, orderIndex, variableName) VALUES ('DB278D84-D117-4D3C-95EF-D32E6AABC623', 'Wound Images', " + (int)DataTypes.AttributeTypeDataType.ImageCapture + ", '0a60a192-ff74-34b2-44d8-5ec9b9bd93e1', 0, 1, 0, 'images_wound_images')");
            }
        }

        /// <summary>
        /// Creates WoundGraph with its key, defaults and a foreign key to AttributeType. It then
        /// seeds graph rows whose attributeTypeFk depends on whether the database is new.
        /// </summary>
        private void AddWoundGraphTable()
        {
            ctx.ExecuteNonQuery(@"CREATE TABLE WoundGraph
      (
      id uniqueidentifier NOT NULL,
      name nvarchar(255) NOT NULL,
      orderIndex int NOT NULL,
      attributeTypeFk uniqueidentifier NOT NULL,
      isAreaVisible bit NOT NULL,
      isAreaReductionVisible bit NOT NULL,
      isMeanDepthVisible bit NOT NULL,
      isMaxDepthVisible bit NOT NULL,
      isVolumeVisible bit NOT NULL,
      isPerimeterVisible bit NOT NULL,
      isDeleted bit NOT NULL,
      modSyncState int NOT NULL,
      serverChangeDate datetime NOT NULL
      )");
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT PK_WoundGraph PRIMARY KEY (id)");
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT DF_WoundGraph_id DEFAULT newid() FOR id");
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT DF_WoundGraph_modSyncState DEFAULT (2) FOR modSyncState");
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT DF_WoundGraph_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT DF_WoundGraph_isDeleted DEFAULT (0) FOR isDeleted");
            // The seed rows below omit isDeleted, modSyncState and serverChangeDate and rely on
            // the defaults just added. Their attributeTypeFk must already exist in AttributeType.
            ctx.ExecuteNonQuery("ALTER TABLE WoundGraph ADD CONSTRAINT FK_WoundGraph_AttributeType FOREIGN KEY (attributeTypeFk) REFERENCES AttributeType(id)");

            if (ctx.IsCreatingNewDatabase)
            {
                // A new database gets two graphs on the Wound Images field. The first shows area
                // and volume; the second shows mean depth, max depth and perimeter.
                ctx.ExecuteNonQuery("INSERT INTO WoundGraph (id, name, orderIndex, attributeTypeFk, isAreaVisible, isAreaReductionVisible, isMeanDepthVisible, isMaxDepthVisible, isVolumeVisible, isPerimeterVisible) VALUES ('D8979D22-47CC-4130-8568-49A466068FE2', '', 0, 'DB278D84-D117-4D3C-95EF-D32E6AABC623', 1, 0, 0, 0, 1, 0)");
                ctx.ExecuteNonQuery("INSERT INTO WoundGraph (id, name, orderIndex, attributeTypeFk, isAreaVisible, isAreaReductionVisible, isMeanDepthVisible, isMaxDepthVisible, isVolumeVisible, isPerimeterVisible) VALUES ('F60C84D8-A6B0-494D-9683-CF5F35F107B1', '', 1, 'DB278D84-D117-4D3C-95EF-D32E6AABC623', 0, 0, 1, 1, 0, 1)");
            }
            else
            {
                // An upgraded database gets one Measurement graph with all six flags set. It
                // points at the attribute type id that the new-database path deletes.
                ctx.ExecuteNonQuery("INSERT INTO WoundGraph (id, name, orderIndex, attributeTypeFk, isAreaVisible, isAreaReductionVisible, isMeanDepthVisible, isMaxDepthVisible, isVolumeVisible, isPerimeterVisible) VALUES ('1DB6F316-A2E9-4160-AF86-DD1AE6A4BF33', 'Measurement', 0, 'dc17d4dd-7ca6-129c-4905-266670e9d176', 1, 1, 1, 1, 1, 1)");
            }
        }

        /// <summary>
        /// Makes displayAttributeTypeFk optional and then clears it for one validation row. The
        /// ALTER must come first, or the column would reject the NULL.
        /// </summary>
        private void UpdateAttributeSetValidation()
        {
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetValidation ALTER COLUMN displayAttributeTypeFk UNIQUEIDENTIFIER NULL");
            ctx.ExecuteNonQuery("update attributesetvalidation set displayattributetypefk = NULL where id = '20CF60DF-AFAD-449D-BB79-5A6C853E15CB'"); //multiple choice doesn't support a display value
        }

        /// <summary>
        /// Enforces unique variableName values across AttributeType. Creation fails if two rows
        /// share a value, and on SQL Server a unique index also admits only one NULL.
        /// </summary>
        private void UpdateAttributeTypeTable()
        {
            ctx.ExecuteNonQuery("CREATE UNIQUE NONCLUSTERED INDEX [IX_AttributeType_VariableName] ON [dbo].[AttributeType] ( [variableName] ASC ) WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF)");
        }

        /// <summary>
        /// Builds the assessment type model and moves existing data into it. The tables must exist
        /// before rows are added, and Series needs assessmentTypeFk before visit series are
        /// inserted. Both note-linking steps read AttributeSet.objectTypeFk before
        /// UpdateAttributeSetTable drops it.
        /// </summary>
        private void AddAssessmentTypes()
        {
            // Create tables
            AddAssessmentTypeTables();

            // Add default assessment types
            AddAssessmentTypesToTable();

            // Link series to assessment types
            LinkSeriesToAssessmentTypes();

            // Link notes to assessment/series types
            LinkNotesToAssessmentTypes();

            // Split up notes on patient into a separate data assessmentTypeSummary instead of an assessment.
            var patientAssessmentIds = SplitPatientNotes();

            UpdateAttributeSetTable();

            // The Details assessment type id comes from PatientDetailsIds and is appended to the
            // patient assessment type ids that SplitPatientNotes returned.
            var patientAssessmentTypeId = PatientDetailsIds.DetailsAssessmentTypeId;

            //Record the patient assessment type
            patientAssessmentIds.Add(patientAssessmentTypeId);

            MakePatientsAnAssessmentType(patientAssessmentTypeId);
        }

        /// <summary>
        /// Handles each AttributeSet whose objectTypeFk equals the value LinkNotesToAssessmentTypes
        /// holds as woundsTypeId and skips. For each one it creates a Patient-type AssessmentType
        /// and links the set to it at orderIndex 0, then returns the ids it created.
        /// </summary>
        private List<Guid> SplitPatientNotes()
        {
            var patientAssessmentIds = new List<Guid>();
            var results = ctx.ExecuteQuery("SELECT id, name, isDeleted FROM AttributeSet WHERE objectTypeFk = 'D11CE823-A8B0-4C11-87F2-9B07E6B48CC4'");
            foreach (var result in results)
            {
                var parentId = (Guid)result[0];
                var name = result[1].ToString();
                // The bit flag becomes 1 or 0 for the parameter, so a deleted attribute set yields
                // a deleted assessment type.
                var isDeleted = (bool)result[2] ? 1 : 0;

                // The new id comes from GuidDeterministic.Create, applied to the set id's default
                // string form with the set name appended.
                var newId = GuidDeterministic.Create(parentId + name);
                patientAssessmentIds.Add(newId);

                // The name also serves as the description, the type is Patient, and orderIndex is
                // 1, after the Details type, which MakePatientsAnAssessmentType adds with
                // orderIndex 0.
                var assessmentTypeData = new Dictionary<string, object>
                {
                    {
                        "@id", newId
                    },
                    {
                        "@name", name
                    },
                    {
                        "@description", name
                    },
                    {
                        "@type", (int)Domain.AssessmentType.Type.Patient
                    },
                    {
                        "@orderIndex", 1
                    },
                    {
                        "@isDeleted", isDeleted
                    }
                };

                // Create a new assessment type for each existing assessment type
                ctx.ExecuteNonQuery(
                    "INSERT INTO AssessmentType (id, name, description, [type], orderIndex, isDeleted) VALUES (@id, @name, @description, @type, @orderIndex, @isDeleted)",
                    assessmentTypeData);

                // Create new attribute set assessment type for each existing attribute set
                ctx.ExecuteNonQuery(string.Format("INSERT INTO AttributeSetAssessmentType (attributeSetFk, assessmentTypeFk, orderIndex) VALUES ('{0}', '{1}', 0)", parentId, newId));
            }

            return patientAssessmentIds;
        }

        /// <summary>
        /// Clears retired bits with AND NOT, leaving all other bits unchanged. Example:
        /// patientRights 4288 (64 + 128 + 4096) becomes 4224 after the first update, 4096 after the
        /// second and 0 after the third.
        /// </summary>
        private void RemoveRightsFromStaffGroups()
        {
            // Removed upload product from patient rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET patientRights = patientRights & ~64;"); 

            // Removed organize product from patient rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET patientRights = patientRights & ~128;");

            // Removed define census grid columns down patient rights - these are now silhouette_lite only settings
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET patientRights = patientRights & ~4096;");

            // Removed export grid results down patient rights - these are now silhouette_lite only settings
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET patientRights = patientRights & ~8192;");

            // Removed refresh my list down patient rights - people don't understand what privelidges they need to see the button and doesn't really provide much benefit
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET patientRights = patientRights & ~2097152"); 

            // Removed import other products into other products down product rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET productRights = productRights & ~512;"); 

            // Removed import other products into patient down product rights
            ctx.ExecuteNonQuery("update staffgroup set productRights = (productRights & ~256)"); 

            // Removed send product rights from patient to organization rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET organizationRights = organizationRights & ~256"); 
        }

        /// <summary>
        /// Adds a description column and drops orderIndex and objectTypeFk. It must follow
        /// LinkNotesToAssessmentTypes, which reads both columns, and SplitPatientNotes, which
        /// filters on objectTypeFk.
        /// </summary>
        private void UpdateAttributeSetTable()
        {
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSet ADD description NVARCHAR(255);");
            ctx.DropColumn("AttributeSet", "orderIndex", "dbo");
            ctx.DropColumn("AttributeSet", "objectTypeFk", "dbo");
        }

        /// <summary>
        /// First links the existing attribute sets to the new assessment types by objectTypeFk.
        /// Then it turns each live Study into a visit Series and copies that study's live
        /// StudyAttribute rows into WoundAttribute.
        /// </summary>
        private void LinkNotesToAssessmentTypes()
        {
            var results = ctx.ExecuteQuery("SELECT id, objectTypeFk, orderIndex FROM AttributeSet;");
            var patientsTypeId = new Guid("2e4cd93c-7c7a-db11-a4d5-0017a4363ee8");
            var woundsTypeId = new Guid("d11ce823-a8b0-4c11-87f2-9b07e6b48cc4");
            var woundAssessmentTypeId = new Guid("952a706d-aa8b-adbd-4e57-ef6ba5b20b65");
            var visitAssessmentTypeId = new Guid("9e6f123e-9f1a-7e86-4073-63619b089ae8");

            foreach (var result in results)
            {
                var attributeSetId = (Guid)result[0];
                var objectTypeId = (Guid)result[1];
                var orderIndex = (int)result[2];

                // patientsTypeId maps to the Wound Assessment type, and woundsTypeId maps to
                // Guid.Empty, which is skipped because SplitPatientNotes handles those sets. Any
                // other value maps to the Visit Assessment type, and orderIndex carries over from
                // the attribute set.
                var assessmentTypeId = objectTypeId == patientsTypeId ? woundAssessmentTypeId :
                    objectTypeId == woundsTypeId ? Guid.Empty : visitAssessmentTypeId;

                if (!assessmentTypeId.Equals(Guid.Empty))
                {
                    // The link id is GuidDeterministic.Create applied to the text '{set id}',
                    // '{assessment type id}' built from both Guids.
                    ctx.ExecuteNonQuery(string.Format("INSERT INTO AttributeSetAssessmentType (id, attributeSetFk, assessmentTypeFk, orderIndex) VALUES ('{0}', '{1}', '{2}', {3});",
                        GuidDeterministic.Create(string.Format("'{0}', '{1}'", attributeSetId, assessmentTypeId)),
                        attributeSetId, assessmentTypeId, orderIndex));
                }
            }

            // Move data from Study table to visit series
            var studies = ctx.ExecuteQuery("SELECT id, patientFk, date FROM Study WHERE isDeleted = 0;");
            foreach (var study in studies)
            {
                // The study id is reused as the new series id and as its studyFk, so the series
                // keeps its study link until RemoveStudyTables drops that column.
                var studyId = (Guid)study[0];
                var patientId = (Guid)study[1];
                // The date is written as year-month-day with a 24-hour time and milliseconds, for
                // use inside the SQL literal.
                var date = ((DateTime)study[2]).ToString("yyyy-MM-dd HH:mm:ss.fff");

                // The new series gets its patientFk and the Visit Assessment type, which fill the
                // two NOT NULL columns added earlier. woundFk stays NULL, which that column
                // allows.
                ctx.ExecuteNonQuery(string.Format(@"INSERT INTO Series (id, date, studyFk, patientFk, assessmentTypeFk) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}')", studyId, date, studyId, patientId, visitAssessmentTypeId));
                var attributes = ctx.ExecuteQuery(string.Format("SELECT attributeTypeFk, value FROM StudyAttribute WHERE studyFk = '{0}' AND isDeleted = 0;", studyId));

                // Move data from StudyAttribute table to WoundAttribute 
                foreach (var attribute in attributes)
                {
                    var attributeTypeId = (Guid)attribute[0];
                    var value = attribute[1].ToString();

                    // Each copied value gets an id from GuidDeterministic.Create over the
                    // attribute type and study ids. It points at the series that replaced the
                    // study and carries the value as text produced by ToString.
                    var seriesValueData = new Dictionary<string, object>
                    {
                        {
                            "@id", GuidDeterministic.Create(string.Format("'{0}', '{1}'", attributeTypeId, studyId))
                        },
                        {
                            "@attributeType", attributeTypeId
                        },
                        {
                            "@value", value
                        },
                        {
                            "@seriesId", studyId
                        }
                    };

                    ctx.ExecuteNonQuery(@"INSERT INTO WoundAttribute (id, attributeTypeFk, value, seriesFk) VALUES (@id, @attributeType, @value, @seriesId);", seriesValueData);
                }
            }
        }

        /// <summary>
        /// Inserts the two fixed assessment types that other steps refer to by id: the visit type
        /// with the WoundState type value and the wound type with the Wound type value. orderIndex,
        /// the flags and the sync fields come from the table defaults.
        /// </summary>
        private void AddAssessmentTypesToTable()
        {
            ctx.ExecuteNonQuery(string.Format("INSERT INTO AssessmentType (id, name, description, type) VALUES ('9e6f123e-9f1a-7e86-4073-63619b089ae8', 'Visit Assessment', 'Visit Assessment', {0});", (int)Domain.AssessmentType.Type.WoundState));

            ctx.ExecuteNonQuery(string.Format("INSERT INTO AssessmentType (id, name, description, type) VALUES ('952a706d-aa8b-adbd-4e57-ef6ba5b20b65', 'Wound Assessment', 'Wound Assessment', {0});", (int)Domain.AssessmentType.Type.Wound));
        }

        /// <summary>
        /// Every existing series is assigned the Wound Assessment type. The column is added
        /// nullable, filled, made NOT NULL and then constrained, because a NOT NULL column cannot
        /// be added while existing rows would hold no value.
        /// </summary>
        private void LinkSeriesToAssessmentTypes()
        {
            // Link series to appropriate assessmentTypeFk
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD assessmentTypeFk UNIQUEIDENTIFIER;");
            ctx.ExecuteNonQuery("UPDATE Series SET assessmentTypeFk = '952a706d-aa8b-adbd-4e57-ef6ba5b20b65';");
            ctx.ExecuteNonQuery("ALTER TABLE Series ALTER COLUMN assessmentTypeFk UNIQUEIDENTIFIER NOT NULL;");
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD CONSTRAINT FK_Series_AssessmentType FOREIGN KEY (assessmentTypeFk) REFERENCES AssessmentType (id) ON DELETE NO ACTION ON UPDATE NO ACTION;");
        }

        /// <summary>
        /// Creates AssessmentType, AttributeSetAssessmentType and StaffGroupAssessmentType with the
        /// same housekeeping columns and defaults (new id, modSyncState 2, current date, isDeleted
        /// 0). Inserts elsewhere can therefore leave those columns out.
        /// </summary>
        private void AddAssessmentTypeTables()
        {
            // Create assessment type summary table
            ctx.ExecuteNonQuery(@"CREATE TABLE AssessmentType(
        id uniqueidentifier NOT NULL,
        name nvarchar(255) NOT NULL,
        description nvarchar(255) NOT NULL,
        type int NOT NULL,
        orderIndex int NOT NULL,
        modSyncState int NOT NULL,
        serverChangeDate datetime NOT NULL,
        isDeleted bit NOT NULL);");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT PK_AssessmentType PRIMARY KEY (id)");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT DF_AssessmentType_id DEFAULT newid() FOR id; ");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT DF_AssessmentType_orderIndex DEFAULT (0) FOR orderIndex;");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT DF_AssessmentType_modSyncState DEFAULT (2) FOR modSyncState;");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT DF_AssessmentType_serverChangeDate DEFAULT getdate() FOR serverChangeDate; ");
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD CONSTRAINT DF_AssessmentType_isDeleted DEFAULT (0) FOR isDeleted;");

            // Create attribute set assessment type table
            ctx.ExecuteNonQuery(@"CREATE TABLE AttributeSetAssessmentType(
        id uniqueidentifier NOT NULL,
        attributeSetFk uniqueidentifier NOT NULL,
        assessmentTypeFk uniqueidentifier NOT NULL,
        orderIndex int NOT NULL,
        modSyncState int NOT NULL,
        serverChangeDate datetime NOT NULL,
        isDeleted bit NOT NULL);");

            // SplitPatientNotes inserts into this table without an id and relies on the newid()
            // default set here.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT PK_AttributeSetAssessmentType PRIMARY KEY (id)");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT DF_AttributeSetAssessmentType_id DEFAULT newid() FOR id; ");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT DF_AttributeSetAssessmentType_modSyncState DEFAULT (2) FOR modSyncState;");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT DF_AttributeSetAssessmentType_serverChangeDate DEFAULT getdate() FOR serverChangeDate; ");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT DF_AttributeSetAssessmentType_isDeleted DEFAULT (0) FOR isDeleted;");

            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT FK_AttributeSetAssessmentType_AssessmentType FOREIGN KEY(assessmentTypeFk) REFERENCES AssessmentType (id); ");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeSetAssessmentType ADD CONSTRAINT FK_AttributeSetAssessmentType_AttributeSet FOREIGN KEY(attributeSetFk) REFERENCES AttributeSet (id);");

            ctx.ExecuteNonQuery(@"CREATE TABLE StaffGroupAssessmentType(
        id uniqueidentifier NOT NULL,
        staffGroupFk uniqueidentifier NOT NULL,
        assessmentTypeFk uniqueidentifier NOT NULL,
        rights int NOT NULL,
        modSyncState int NOT NULL,
        serverChangeDate datetime NOT NULL,
        isDeleted bit NOT NULL);");

            // Holds rights per staff group and assessment type; MapAssessmentTypesToStaffGroups
            // fills it from StaffGroup.assessmentRights near the end of Run.
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT PK_StaffGroupAssessmentType PRIMARY KEY (id)");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT DF_StaffGroupAssessmentType_id DEFAULT newid() FOR id; ");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT DF_StaffGroupAssessmentType_modSyncState DEFAULT (2) FOR modSyncState;");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT DF_StaffGroupAssessmentType_serverChangeDate DEFAULT getdate() FOR serverChangeDate; ");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT DF_StaffGroupAssessmentType_isDeleted DEFAULT (0) FOR isDeleted;");

            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT FK_StaffGroupAssessmentType_AssessmentType FOREIGN KEY(assessmentTypeFk) REFERENCES AssessmentType (id); ");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupAssessmentType ADD CONSTRAINT FK_StaffGroupAssessmentType_StaffGroup FOREIGN KEY(staffGroupFk) REFERENCES StaffGroup (id);");
        }

        /// <summary>
        /// Removes the SeriesWound link table by moving its data onto Series.woundFk and
        /// WoundAttribute.seriesFk. The old links are then dropped and the new foreign keys added.
        /// Both new columns start nullable so they can be filled before any constraint applies.
        /// </summary>
        private void RemoveSeriesWoundTable()
        {
            // Add series Wound Fk
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD woundFk UNIQUEIDENTIFIER;");

            // Add seriesFk to wound attribute fk
            ctx.ExecuteNonQuery("ALTER TABLE WoundAttribute ADD seriesFk UNIQUEIDENTIFIER;");

            // Fills Series.woundFk. This throws, stopping the upgrade, if a live series does not
            // have exactly one live SeriesWound row.
            AddWoundDataToSeriesTable();

            // Move series data from serieswound into wound attributes
            AddSeriesDataToWoundAttributeTable();

            // Remove serieswoundfk from wound attribute
            ctx.DropConstraint("Wound", "FK_Wound_Series", "dbo");
            // The constraints and the index on seriesWoundFk go before that column, and the column
            // goes before SeriesWound itself, because each item still depends on the next.
            ctx.DropConstraint("WoundAttribute", "FK_Attribute_SeriesWound", "dbo");
            ctx.DropIndex("WoundAttribute", "IX_WoundAttribute_SeriesWoundFk");
            ctx.DropColumn("WoundAttribute", "seriesWoundFk", "dbo");

            ctx.DropTable("SeriesWound", "dbo");

            // Set not null constraint for seriesFk
            ctx.ExecuteNonQuery("ALTER TABLE WoundAttribute ALTER COLUMN seriesFk UNIQUEIDENTIFIER NOT NULL;");
            // WoundAttribute.seriesFk becomes NOT NULL only now, so an attribute that had no
            // SeriesWound row keeps NULL and makes this change fail. Series.woundFk stays
            // nullable.
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD CONSTRAINT [FK_Series_Wound] FOREIGN KEY ([woundFk]) REFERENCES [Wound] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");
            ctx.ExecuteNonQuery("ALTER TABLE WoundAttribute ADD CONSTRAINT [FK_WoundAttribute_Series] FOREIGN KEY ([seriesFK]) REFERENCES [Series] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");
        }

        /// <summary>
        /// Copies each wound attribute's series from its SeriesWound row and carries the
        /// SeriesWound deletion flag (result[3]) over. Example: a live attribute under a deleted
        /// SeriesWound gets isdeleted = 1, while an attribute that is already deleted is left
        /// alone.
        /// </summary>
        private void AddSeriesDataToWoundAttributeTable()
        {
            var queryResults = ctx.ExecuteQuery("select wa.id, wa.isdeleted, sw.seriesFk, sw.isdeleted from woundattribute wa inner join serieswound sw on sw.id = wa.serieswoundfk");
            foreach (var result in queryResults)
            {
                var woundAttributeId = (Guid)result[0];
                var attIsDeleted = (bool)result[1];
                var seriesId = (Guid)result[2];
                var attributeIsDeleted = (bool)result[3];

                var parameters = new Dictionary<string, object> { { "@seriesid", seriesId }, { "@id", woundAttributeId } };

                ctx.ExecuteNonQuery("UPDATE WoundAttribute SET seriesFk = @seriesId WHERE id = @id;", parameters);
                if (attributeIsDeleted && !attIsDeleted)
                {
                    ctx.ExecuteNonQuery("UPDATE WoundAttribute SET isdeleted = 1 WHERE id = @id;", parameters);
                }
            }
        }

        /// <summary>
        /// Sets Series.woundFk for every series. A live series must have exactly one live
        /// SeriesWound, otherwise an ApplicationException stops the upgrade. A deleted series takes
        /// its first SeriesWound row, or falls back to a wound of the same patient found through
        /// Study.
        /// </summary>
        private void AddWoundDataToSeriesTable()
        {
            var queryResults = ctx.ExecuteQuery("select id, isdeleted from series");
            foreach (var result in queryResults)
            {
                var seriesId = (Guid)result[0];
                var isDeleted = (bool)result[1];
                Guid woundId;

                if (!isDeleted)
                {
                    var serieswounds = ctx.ExecuteQuery(string.Format("select woundfk from serieswound where isdeleted = 0 and seriesFk = '{0}'", seriesId));
                    if (serieswounds.Length != 1)
                    {
                        throw new ApplicationException("Must have 1 serieswound record assigned to a series");
                    }

                    woundId = (Guid)serieswounds[0][0];
                }
                else // deleted series
                {
                    // Sorting by isdeleted, then by newest serverchangedate, prefers a live row,
                    // and only when all rows are deleted is the most recently changed one used.
                    // Example: a deleted row changed later and a live row changed earlier yield
                    // the live row.
                    var serieswounds = ctx.ExecuteQuery(string.Format("select woundfk from serieswound where seriesFk = '{0}' order by isdeleted, serverchangedate desc;", seriesId));
                    if (serieswounds.Length == 0)
                    {
                        // Log warning and try to set the deleted series.woundFk to Wound.id, when possible. 
                        Log.Debug($"A deleted series ({seriesId}) has no matching SeriesWound record. Trying to find a Wound to link it to.");

                        // SeriesWound is a dependency, if physically deleted, or should be a foreign key to the
                        // series (and only the series) deletion was allowed. Attempt to link to a wound, to
                        // allow the series to be deleted. Only applicable for SQL Server.
                        var resultsByPatient = ctx.ExecuteQuery(
                            $@"SELECT TOP 1 w.id
FROM Wound w
INNER JOIN Study st ON st.patientFk = w.patientFk
INNER JOIN Series s ON s.studyFk = st.id
WHERE s.id = '{seriesId}';");
                        // TOP 1 without ORDER BY returns some single wound of the series' patient.
                        // If the patient has no wound at all, the upgrade fails.
                        if (resultsByPatient.Length == 0)
                        {
                            throw new ApplicationException("A deleted series has no matching SeriesWound or Wound record.");
                        }

                        woundId = (Guid)resultsByPatient[0][0];
                    }
                    else
                    {
                        woundId = (Guid)serieswounds[0][0];
                    }
                }

                ctx.ExecuteNonQuery(string.Format("update series set woundFk = '{0}' where id = '{1}'", woundId, seriesId));
            }
        }

        /// <summary>
        /// SQL Server only. Templates triggered by study note changes are switched to wound note
        /// changes, and then the old trigger columns are dropped; the updates must run before the
        /// drops.
        /// </summary>
        private void RemoveVisitNotesChanged()
        {
            // Edited visit notes -> edited assessment notes (via patient)
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("UPDATE SeriesReportTemplate SET triggerOnWoundNoteChange = 1 WHERE triggerOnStudyNoteChange = 1;");
                ctx.ExecuteNonQuery("UPDATE SeriesEmailTemplate SET triggerOnWoundNoteChange = 1 WHERE triggerOnStudyNoteChange = 1;");
                ctx.DropColumn("SeriesReportTemplate", "triggerOnStudyNoteChange", "dbo");
                ctx.DropColumn("SeriesEmailTemplate", "triggerOnStudyNoteChange", "dbo");
            }
        }

        /// <summary>
        /// Adds AttributeType.fieldWidth and sets widths and some orderIndex values for known
        /// attribute sets and types. The column is NOT NULL with a default of 0, so existing rows
        /// receive 0 as it is added.
        /// </summary>
        private void UpdateAttributeTypes()
        {
            ctx.ExecuteNonQuery(@"
ALTER TABLE AttributeType
ADD [fieldWidth] [int] NOT NULL CONSTRAINT [DF_AttributeType_fieldWidth] DEFAULT ((0))
");

            // Set-wide updates come before the per-type overrides for the same set. Example: the
            // second query gives every type in its set width 2, and the third query sets one type
            // in that set back to 1.
            var fieldWidthQueries = new List<string>
            {
            "update AttributeType set fieldWidth=1 where AttributeSetFk='B4E23252-1905-46BC-A6F4-EAF57C4CC02C'",
            "update AttributeType set fieldWidth=2 where AttributeSetFk='B9B15ADD-AAB6-4FB4-B111-4354BA32018B'",
            "update AttributeType set fieldWidth=1 where id='F7601F0C-8659-4E58-8CCE-1290A36C9FD0' and AttributeSetFk='B9B15ADD-AAB6-4FB4-B111-4354BA32018B'",
            "update AttributeType set fieldWidth=2 where AttributeSetFk='236391E9-1661-4497-B18A-1CBEE846B3D2'",
            "update AttributeType set fieldWidth=2 where AttributeSetFk='23221514-3CD6-4AF0-9FE2-070E8A1803B3'",
            "update AttributeType set fieldWidth=2 where id='C5696DAC-F724-41E6-8B06-D463F28CE482' and AttributeSetFk='5E176FDB-B74B-4026-BBCD-27458CAEDCFC'",
            "update AttributeType set fieldWidth=2 where id='DBC9DC6A-761F-4561-AED0-347F58CCD148' and AttributeSetFk='5E176FDB-B74B-4026-BBCD-27458CAEDCFC'",
            "update AttributeType set fieldWidth=1 where id='EAB04821-CF0B-4F8D-836B-21E9C2A023C7' and AttributeSetFk='5E176FDB-B74B-4026-BBCD-27458CAEDCFC'",
            "update AttributeType set fieldWidth=2 where AttributeSetFk='41DE6157-5E83-4631-A262-B209FEF682AA'",
            "update AttributeType set fieldWidth=1 where id='632CC375-CDDF-40F6-A721-CC87119B5527' and AttributeSetFk='41DE6157-5E83-4631-A262-B209FEF682AA'",
            "update AttributeType set fieldWidth=1 where id='0E2BBCB9-A5A0-4DC2-874A-CEC6B9EE9CDD' and AttributeSetFk='41DE6157-5E83-4631-A262-B209FEF682AA'",
            "update AttributeType set orderIndex=7 where id='D45EC19F-981B-4FB4-A2DC-7A7BBE687715' and AttributeSetFk='41DE6157-5E83-4631-A262-B209FEF682AA'",
            "update AttributeType set orderIndex=9 where id='0E2BBCB9-A5A0-4DC2-874A-CEC6B9EE9CDD' and AttributeSetFk='41DE6157-5E83-4631-A262-B209FEF682AA'",
            "update AttributeType set fieldWidth=1 where AttributeSetFk='AEF21777-A065-415C-8F4A-9CF6A244BB05'",
            "update AttributeType set fieldWidth=0 where id='479A15BF-7F8C-4098-A896-B466A7160CD1' and AttributeSetFk='AEF21777-A065-415C-8F4A-9CF6A244BB05'",
            "update AttributeType set fieldWidth=1 where AttributeSetFk='861801BC-614D-4789-BE0B-8E6C44E86C2D'",
            "update AttributeType set fieldWidth=2 where AttributeSetFk='83993A3D-B4FB-4A0D-93C7-19B835C8C3CC'",
            "update AttributeType set fieldWidth=1 where id='9A50B8E7-882E-448F-8B0A-F2AFA0B45C1D' and AttributeSetFk='83993A3D-B4FB-4A0D-93C7-19B835C8C3CC'",
            "update AttributeType set fieldWidth=1 where id='B7B10878-34F4-46AA-9B58-A350C4965255' and AttributeSetFk='83993A3D-B4FB-4A0D-93C7-19B835C8C3CC'",
            "update AttributeType set orderIndex=1, fieldWidth=2 where id='0AA73F67-C459-4D47-99A8-C62024C7FA19' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=1, fieldWidth=2 where id='F525DBEA-7508-4F40-8D95-B35EA3E16B7C' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=2, fieldWidth=2 where id='6FE8241D-DDAE-4C57-A97D-DCF39683E95D' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",

            "update AttributeType set orderIndex=3, fieldWidth=2 where id='95782526-EE43-4BF0-9FEC-1070DF6E7E87' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=4, fieldWidth=1 where id='5885FB89-D1BC-4BDA-8F57-8FFD572D5253' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=5, fieldWidth=1 where id='8671D652-0BD4-F6DD-A4DB-B603B9D4B806' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=6, fieldWidth=1 where id='BCFFB31E-C92C-49C0-839F-4A3CFA6E6529' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",
            "update AttributeType set orderIndex=7, fieldWidth=1 where id='DF4716A5-F218-4BCD-8CFE-4A520CA947C7' and AttributeSetFk='BAA7008E-997E-4728-A03E-8C497BA83361'",

            "update AttributeType set orderIndex=0, fieldWidth=1 where id='691535EB-AB3D-4D65-9ED1-9057B4A5D271' and AttributeSetFk='7BD5CCBA-C6AC-41AB-88D0-D83AB9085772'",
            "update AttributeType set orderIndex=1, fieldWidth=2 where id='48A97F9C-6967-4BE4-BD20-3844AA163996' and AttributeSetFk='7BD5CCBA-C6AC-41AB-88D0-D83AB9085772'",
            "update AttributeType set orderIndex=2, fieldWidth=2 where id='0C2557A5-ABC5-4806-B7FF-202C70A0DC23' and AttributeSetFk='7BD5CCBA-C6AC-41AB-88D0-D83AB9085772'",
            "update AttributeType set orderIndex=3 where id='2C1E6918-A26B-45FA-9EAD-0FEC9D5C36BF' and AttributeSetFk='7BD5CCBA-C6AC-41AB-88D0-D83AB9085772'",
        "update AttributeType set fieldWidth=1 where AttributeSetFk='061C6EC7-F58D-466C-83FF-F6408C741689'",
        "update AttributeType set fieldWidth=0 where id='A5C574B2-B741-491F-A59C-A30066D5B07E' and AttributeSetFk='061C6EC7-F58D-466C-83FF-F6408C741689'",
        "update AttributeType set fieldWidth=1 where AttributeSetFk='5F451A47-1A56-4C24-96C5-E1B38BE27459'", // Note
        "update AttributeType set fieldWidth=1 where AttributeSetFk='AE7BD7FA-C09D-4893-BE91-2AC8A411373D'", // Note
        "update AttributeType set fieldWidth=0 where dataType="+ (int)DataTypes.AttributeTypeDataType.Text+" and isMultiLine=1" // any standard multi-line (override any errors in config data)
            };

            // Statements run one at a time in list order. The last query sets width 0 for every
            // multi-line text type after all the set-specific updates, so it overrides them.
            fieldWidthQueries.ForEach(s => ctx.ExecuteQuery(s));
        }

        /// <summary>
        /// Gives every Series its patient directly, read from its Study. A series whose studyFk
        /// matches no Study stays NULL, and the NOT NULL change then fails.
        /// </summary>
        private void AddPatientKeyToSeriesTable()
        {
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD patientFk UNIQUEIDENTIFIER;");
            ctx.ExecuteNonQuery("Update series set patientFk = (Select patientFk from Study where series.studyFk = study.id);");
            ctx.ExecuteNonQuery("ALTER TABLE Series ALTER COLUMN patientFk UNIQUEIDENTIFIER NOT NULL;");
            ctx.ExecuteNonQuery("ALTER TABLE Series ADD CONSTRAINT [FK_Series_Patient] FOREIGN KEY ([patientFk]) REFERENCES [Patient] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");
        }

        /// <summary>
        /// Removes Study and StudyAttribute after their data has moved into Series and
        /// WoundAttribute, and on SQL Server also drops the listed database functions.
        /// </summary>
        private void RemoveStudyTables()
        {
            // The Series foreign key and index on StudyFk go first so the column can be dropped.
            // StudyAttribute goes before Study, because its rows carry studyFk.
            ctx.DropConstraint("Series", "FK_Series_Study", "dbo");
            ctx.DropIndex("Series", "IX_Series_StudyFk");
            ctx.DropColumn("Series", "StudyFk", "dbo");

            ctx.DropTable("StudyAttribute", "dbo");

            ctx.DropTable("Study", "dbo");

            // DROP ALL THE FUNCTIONS:
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("drop function [dbo].[AdmissionStatusAtDate];");
                ctx.ExecuteNonQuery("drop function [dbo].[CalculateSeriesArea];");
                ctx.ExecuteNonQuery("drop function [dbo].[CanAccessPatient];");
                ctx.ExecuteNonQuery("drop function [dbo].[GetPatientDomainId];");
                ctx.ExecuteNonQuery("drop function [dbo].[GetPatientLocalDomainId];");
                ctx.ExecuteNonQuery("drop function [dbo].[GetWoundLocation];");
                ctx.ExecuteNonQuery("drop function [dbo].[WoundNoteAtDate];");
                ctx.ExecuteNonQuery("drop function [dbo].[WoundStateAtDate];");
            }
        }

        /// <summary>
        /// SQL Server only. Deletes each StaffGroupReportPermission whose reportTypeFk matches a
        /// ReportTemplate id, then drops the report template tables with ReportTemplate last.
        /// Permissions that point elsewhere survive and later feed MapStaffGroupReportPermissions.
        /// </summary>
        private void RemovePopulationReportFunctionality()
        {
            if (!ctx.IsServer) return;
            // If population reports are being used, they will display with the patient report template within the
            // reporting UI. They need to be removed first so that this does not create errors with the SQL constraints
            var reportPermissions = ctx.ExecuteQuery(@"select sgp.id from StaffGroupReportPermission sgp 
       inner join ReportTemplate rt
       on sgp.reportTypeFk = rt.id");
            foreach (var result in reportPermissions)
            {
                // Deletes one permission per statement, using the ids gathered by the query above.
                ctx.ExecuteQuery("delete from StaffGroupReportPermission where id = @id", new Dictionary<string, object> { { "@id", result[0] }});
            }

            ctx.DropTable("ReportTemplateParameterValidation", "dbo");

            ctx.DropTable("ReportTemplateParameterLookupItem", "dbo");

            ctx.DropTable("ReportTemplateDatasourceParameter", "dbo");

            ctx.DropTable("ReportTemplateDatasource", "dbo");

            ctx.DropTable("ReportTemplateParameter", "dbo");

            ctx.DropTable("ReportTemplateAttributeTypeReference", "dbo");

            ctx.DropTable("ReportTemplateAssembly", "dbo");

            ctx.DropTable("ReportTemplate", "dbo");

        }

        /// <summary>
        /// Runs on both database types. It removes the Series link to Protocol, the protocol tables
        /// and AttributeType.isReadOnly, dropping the default before the column because a column
        /// with a default constraint cannot be dropped.
        /// </summary>
        private void RemoveProtocolEngineFunctionality()
        {
            ctx.DropConstraint("Series", "FK_Series_Protocol", "dbo");
            ctx.DropColumn("Series", "protocolFk", "dbo");

            ctx.DropTable("StaffGroupProtocolPermission", "dbo");

            ctx.DropTable("ProtocolFlow", "dbo");

            ctx.DropTable("ProtocolItem", "dbo");

            ctx.DropTable("Protocol", "dbo");

            ctx.DropDefault("AttributeType", "isReadonly");
            ctx.DropColumn("AttributeType", "isReadOnly", "dbo");
        }

        /// <summary>
        /// Runs on both database types; each DROP fails if its table does not exist.
        /// </summary>
        private void RemoveDataLinkFunctionality()
        {
            ctx.ExecuteNonQuery("DROP TABLE ImageCaptureDataLink"); // this is suggested to be removed first to avoid FK issues.
            ctx.ExecuteNonQuery("DROP TABLE PatientDataLink");
            ctx.ExecuteNonQuery("DROP TABLE ReportDataLink");
            ctx.ExecuteNonQuery("DROP TABLE SeriesDataLink");
        }

        /// <summary>
        /// Drops DatabaseExportSettings on SQL Server only.
        /// </summary>
        private void RemoveDatabaseExportFunctionality()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("DROP TABLE DatabaseExportSettings");
            }
        }

        /// <summary>
        /// Sets isDeleted back to 0 for one fixed staff group id; if no row has that id, the update
        /// changes nothing.
        /// </summary>
        private void SwitchOnGaltetecImporterStaffGroup()
        {
            ctx.ExecuteNonQuery("Update StaffGroup Set Isdeleted=0 where id = '8E8588B4-8C60-4090-99AA-A10B705F9150'");
        }

        /// <summary>
        /// Adds woundRights and assessmentRights as smallint with default 0, so every existing
        /// group starts with no bits set in either column.
        /// </summary>
        private void UpdateStaffGroupTable()
        {
            // Keep the defaults so not required to insert values for existing data.
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroup ADD woundRights smallint NOT NULL CONSTRAINT [DF__StaffGroup__woundRights]  DEFAULT ((0))");
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroup ADD assessmentRights smallint NOT NULL CONSTRAINT [DF__StaffGroup__assessmentRights]  DEFAULT ((0))");
        }

        /// <summary>
        /// Derives new rights bits from old ones with OR, keeping any bits already set. Example: a
        /// group with patientRights 2048 + 262144 ends with woundRights 1 | 2 = 3, and userRights 5
        /// (1 + 4) gains 8 to become 13.
        /// </summary>
        private void UpgradeStaffGroupRights()
        {
            //Upgrade wound rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET woundRights = (woundRights | 1) WHERE patientRights & 2048 != 0"); // create
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET woundRights = (woundRights | 2) WHERE patientRights & 262144 != 0"); // edit
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET woundRights = (woundRights | 2) WHERE patientRights & 524288 != 0"); // archive

            //Upgrade product rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET productRights = (productRights | 16384) WHERE productRights & 2 != 0"); //export
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET productRights = (productRights | 16384) WHERE productRights & 4 != 0"); //arrange
            // This update has no condition, so every group, deleted or not, gains productRights
            // bits 1, 8 and 16.
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET productRights = (productRights | 1 | 8 | 16)"); //import, make notes, exclude

            //User rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET userRights = (userRights | 8) WHERE userRights & 1 != 0"); //create user
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET userRights = (userRights | 8) WHERE userRights & 2 != 0"); //edit user
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET userRights = (userRights | 8) WHERE userRights & 4 != 0"); //archive user

            //unit rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET unitRights = (unitRights | 8) WHERE unitRights & 1 != 0"); //create 
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET unitRights = (unitRights | 8) WHERE unitRights & 2 != 0"); //edit
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET unitRights = (unitRights | 8) WHERE unitRights & 4 != 0"); //archive

            //Upgrade assessment rights
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET assessmentRights = (assessmentRights | 1) WHERE patientRights & 4096 != 0"); // create
            // Reads patientRights bits 64, 128 and 4096 before RemoveRightsFromStaffGroups clears
            // them at the end of Run.
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET assessmentRights = (assessmentRights | 2) WHERE (patientRights & 64 != 0) OR (patientRights & 128 != 0)"); // edit
        }

        /// <summary>
        /// Gives every live staff group one StaffGroupAssessmentType row per live assessment type,
        /// carrying the group's assessmentRights. Example: 3 groups and 4 types lead to 12
        /// existence checks, each followed by one update or one insert.
        /// </summary>
        private void MapAssessmentTypesToStaffGroups()
        {
            var staffGroups = ctx.ExecuteQuery("SELECT id, assessmentRights FROM StaffGroup WHERE isDeleted = 0");
            var assessmentTypes = ctx.ExecuteQuery("SELECT id FROM AssessmentType WHERE isDeleted = 0");

            foreach (var staffGroup in staffGroups)
            {
                var staffGroupId = (Guid)staffGroup[0];
                // assessmentRights was added as smallint, so it is read here as short.
                var assessmentRights = (short)staffGroup[1];

                foreach (var assessmentType in assessmentTypes)
                {
                    var assessmentTypeId = (Guid)assessmentType[0];
                    var parameters = new Dictionary<string, object>
                    {
                        { "staffGroupId", staffGroupId },
                        { "assessmentTypeId", assessmentTypeId },
                        { "assessmentRights", assessmentRights }
                    };
                    var existingRecord = ctx.ExecuteQuery("SELECT 1 FROM StaffGroupAssessmentType WHERE isDeleted = 0 AND staffGroupFk = @staffGroupId AND assessmentTypeFk = @assessmentTypeId", parameters);

                    if (existingRecord != null && existingRecord.Length != 0)
                    {
                        ctx.ExecuteQuery("UPDATE StaffGroupAssessmentType SET rights = @assessmentRights WHERE staffGroupFk = @staffGroupId AND assessmentTypeFk = @assessmentTypeId", parameters);
                    }
                    else
                    {
                        // The insert leaves out id, modSyncState, serverChangeDate and isDeleted
                        // and relies on the defaults from AddAssessmentTypeTables.
                        ctx.ExecuteQuery("INSERT INTO StaffGroupAssessmentType(staffGroupFk, assessmentTypeFk, rights) VALUES(@staffGroupId, @assessmentTypeId, @assessmentRights)", parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Sets bit 8 on StaffGroup.assessmentRights for live groups holding a live report
        /// permission with rights 1 or 2. This runs before MapAssessmentTypesToStaffGroups copies
        /// the rights, so the StaffGroupAssessmentType rows carry the bit as well.
        /// </summary>
        private void MapStaffGroupReportPermissions()
        {
            // Map wound reports and measurement reports to StaffGroupAssessmentType with view only permission
            ctx.ExecuteQuery("UPDATE StaffGroup SET assessmentRights = (assessmentRights | 8) WHERE EXISTS (SELECT * from StaffGroupReportPermission WHERE isDeleted = 0 AND (rights = 1 OR rights = 2) AND staffGroupFk = StaffGroup.id) AND isDeleted = 0");
        }

        /// <summary>
        /// Forces the TouchIdEnabled setting to true in the organisation settings XML and saves the
        /// file. When no document is available it only logs a warning and returns.
        /// </summary>
        private void EnableTouchIdOrganisationSetting()
        {
            var xmlDocument = ctx.GetOrganisationSettingsXmlFile();

            if (xmlDocument == null)
            {
                Log.Warn("Unable to locate the organisation setting XML file and enable the touch Id setting.");
                return;
            }

            // The // path finds the first TouchIdEnabled element at any depth. When none exists, a
            // new one is appended under the document element.
            var node = xmlDocument.SelectSingleNode("//TouchIdEnabled");
            if (node == null)
            {
                var newNode = xmlDocument.CreateElement("TouchIdEnabled");
                newNode.InnerText = "true";
                xmlDocument.DocumentElement.AppendChild(newNode);
            }
            else
            {
                node.InnerText = "true";
            }

            // The document is written to Settings/OrganisationSettings.xml under
            // DataRootDirectory, replacing that file's contents.
            var path = Path.Combine(ctx.DataRootDirectory, "Settings", "OrganisationSettings.xml");
            xmlDocument.Save(path);

        }
    }
}
