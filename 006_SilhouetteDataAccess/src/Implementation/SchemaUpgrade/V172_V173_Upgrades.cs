/*
 * Performs one schema-upgrade step on a SQL Server database, plus a rewrite of the organisation
 * settings XML file, through the DatabaseUpgradeItem context passed to the constructor. Run calls
 * a fixed sequence of private steps, and each step adds, alters or drops tables, columns,
 * constraints and rows through the context's execute and drop helpers. Some steps read rows,
 * change them in memory and write them back one row at a time with parameterised updates. The
 * depth migration must run before the unit conversion, because volume is first computed in
 * square-centimetre area units and only then rescaled. Two steps throw to stop the upgrade when
 * the existing data cannot be carried forward.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;
using Silhouette.Common.Settings;
using Silhouette.DataAccess.Framework;
using Silhouette.Security.Cryptography;
using Silhouette.Shared.Util;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Holds only the upgrade context; every step works through it, so the steps share no other
    /// state apart from the static logger.
    /// </summary>
    internal class V172_V173_Upgrades
    {
        /// <summary>
        /// Used only by the settings-file migration to report where it looked for the file and when
        /// the file is missing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (V172_V173_Upgrades));

        /// <summary>
        /// Supplies the SQL helpers, the IsCreatingNewDatabase flag and DataRootDirectory that the
        /// steps read.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;

        public V172_V173_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }
        
        /// <summary>
        /// Order matters: MigrateDepthInformationToOutlineTable fills volume and drops ImageMetric
        /// before ConvertAreaAndVolumeToMM multiplies area and volume, so every migrated volume is
        /// rescaled together with its area.
        /// </summary>
        public void Run()
        {
            AddApplicationRightsColumn();
            AddImageFormatTable();
            AddIsTraceableColumn();
            DropAreaReductionFeature();
            SetCorrectFieldLengthMaxLengthConstraints();
            RemoveDicomSupport();
            DropTissueTypeColumnsFromOutlineTable();
            MigrateDepthInformationToOutlineTable();
            ConvertAreaAndVolumeToMM();
            AddSlugsForAssessmentTypes();
            RemoveSdrIdColumnFromImageCapture();
            RemoveAnatomySetsTable();
            RemoveLastUnitLoggedFeature();
            AddAdditionalValidationOptionsForTextNoteFields();
            MakeWifiNetworkSelectionPersistent();
            MigrateOrganisationSettingsFile();
            MakeNetworkDescriptionRequired();
            LowercaseBooleanNoteFieldValues();
            RemoveDateTimeNoteFieldSupport();
        }

        private void MakeNetworkDescriptionRequired()
        {
            // Null descriptions are filled first because the NOT NULL alter below fails while any
            // row still holds NULL.
            ctx.ExecuteNonQuery("UPDATE NetworkConfiguration SET networkDescription = 'Default Network' where networkDescription IS NULL");
            ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ALTER COLUMN networkDescription NVARCHAR(255) NOT NULL");
        }

        private void RemoveLastUnitLoggedFeature()
        {
            // The foreign key and the default are dropped before their columns, because SQL Server
            // will not drop a column that a constraint still depends on.
            ctx.DropConstraint("StaffUser", "FK_StaffUser_Unit", "dbo");
            ctx.DropColumn("StaffUser", "unitLastLoggedInto", "dbo");
            ctx.DropDefault("StaffUser", "unitLastLoggedIntoChangeDate");
            ctx.DropColumn("StaffUser", "unitLastLoggedIntoChangeDate", "dbo");
        }

        private void AddAdditionalValidationOptionsForTextNoteFields()
        {
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType ADD validationRegex NVARCHAR(255) NULL");
        }

        private void MakeWifiNetworkSelectionPersistent()
        {
            ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD lastNetwork UNIQUEIDENTIFIER NULL");
            ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD CONSTRAINT FK_StaffUser_NetworkConfiguration FOREIGN KEY(lastNetwork) REFERENCES NetworkConfiguration(id)");
            // A NOT NULL column added to a populated table needs a default, which gives each
            // existing row its value.
            ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD lastNetworkChangeDate datetime NOT NULL DEFAULT(CONVERT([datetime], '1980-01-01', (0)))");
        }

        private void RemoveAnatomySetsTable()
        {
            // The index and foreign key go first, then the referencing column, and the AnatomySets
            // table is dropped last once nothing points at it.
            ctx.FindAndDropIndex("Anatomy", "anatomySetFk");
            ctx.DropConstraint("Anatomy", "FK_Anatomy_AnatomySets", "dbo");
            ctx.DropColumn("Anatomy", "anatomySetFk", "dbo");
            ctx.DropTable("AnatomySets", "dbo");
        }

        private void MigrateDepthInformationToOutlineTable()
        {
            // Convert the imagemetric to outline inline to outline data
            // change the col definitions of area and perimite to NULL capable
            // create new cols maxDepth, avgDepth, volume
            ctx.ExecuteNonQuery("ALTER TABLE Outline ALTER COLUMN area float NULL");
            // Area and perimeter become nullable at the same point as the three new depth columns,
            // which are also nullable, so existing outlines stay valid.
            ctx.ExecuteNonQuery("ALTER TABLE Outline ALTER COLUMN perimeter float NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Outline ADD maxDepth float NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Outline ADD avgDepth float NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Outline ADD volume float NULL");

            // Only live metric rows are copied. Each one must map to exactly one live outline on
            // the same image capture.
            object[][] imageMetricData = ctx.ExecuteQuery("SELECT imageCaptureFk, maxDepth, avgDepth FROM ImageMetric WHERE isDeleted = 0");
            
            foreach (object[] data in imageMetricData)
            {
                var imageCaptureId = (Guid) data[0];
                // The unboxing casts to float need the columns to come back as single-precision
                // values; a double-valued column would make them throw InvalidCastException.
                double maxDepth = (float)data[1];
                double avgDepth = (float)data[2];
                double volume;

                int outlineCount = ctx.ExecuteScalar<int>($"SELECT COUNT(id) FROM Outline WHERE imageCaptureFk = '{imageCaptureId}' AND isDeleted = 0");

                // Any count other than one, including zero, throws DatabaseSchemaException and
                // stops before ImageMetric is dropped.
                if (outlineCount != 1)
                {
                    throw new DatabaseSchemaException(string.Format("Invalid database state - ImageMetric record found but multiple outlines are present on image {0}.  Number of outlines {1}.", imageCaptureId, outlineCount));
                }

                double outlineArea = ctx.ExecuteScalar<double>(string.Format("SELECT area FROM Outline WHERE imageCaptureFk = '{0}' AND isDeleted = 0", imageCaptureId));

                // Area is still in cm² at this point. For example, area 2.5 and avgDepth 3 give
                // 0.75, and the later ×1000 turns that into 750, matching 250 mm² × 3 mm.
                volume = outlineArea * avgDepth / 10; // Needs to be multiplied by 100 to give mm3 but then divided by 1000 as was mm2 and is currently cm2.

                // The update targets the single live outline checked above, matched by image
                // capture rather than by outline id.
                ctx.ExecuteNonQuery(
                    "UPDATE Outline SET maxDepth = @maxDepth, avgDepth = @avgDepth, volume = @volume WHERE imageCaptureFk = @imageCaptureId AND isDeleted = 0",
                    new Dictionary<string, object> { { "@maxDepth", maxDepth }, { "@avgDepth", avgDepth }, { "@volume", volume }, { "@imageCaptureId", imageCaptureId } });
            }

            // Reached only after every metric row has been copied, because any mismatch throws
            // inside the loop first.
            ctx.DropTable("ImageMetric", "dbo");
        }

        /// <summary>
        /// Every outline row is rescaled, deleted ones included. For example, an area of 1.234
        /// becomes 123.4, and a NULL volume stays NULL.
        /// </summary>
        private void ConvertAreaAndVolumeToMM()
        {
            // All area is 3dp currently so don't need to worry about lossyness.
            ctx.ExecuteNonQuery("UPDATE Outline SET area = area * 100, volume = volume * 1000");
        }

        /// <summary>
        /// The slug column is added as nullable, then filled, then made NOT NULL, so rows that
        /// exist before the fill do not block the alter.
        /// </summary>
        private void AddSlugsForAssessmentTypes()
        {
            // Add Slug column as temporarily nullable.
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD slug NVARCHAR(255) NULL");

            // Ids and names are buffered first so the reader is disposed before the update and
            // slug-lookup commands run on the context.
            var assessmentTypes = new Dictionary<Guid, string>();

            using (DbDataReader reader = ctx.ExecuteDataReader("SELECT id, name FROM AssessmentType"))
            {
                while (reader.Read())
                {
                    Guid id = reader.GetGuid(0);
                    string name = reader.GetString(1);
                    assessmentTypes.Add(id, name);
                }
            }

            // Each slug is generated after the earlier rows have been updated, so the suffix
            // lookup counts slugs already given to the same name in this loop.
            foreach (var assessmentType in assessmentTypes)
            {
                ctx.ExecuteNonQuery("UPDATE AssessmentType SET slug = @slug WHERE id = @id",
                    new Dictionary<string, object>() { { "@id", assessmentType.Key }, { "@slug", GenerateSlug(assessmentType.Value) } });
            }

            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ALTER COLUMN slug NVARCHAR(255) NOT NULL");
        }

        private string GenerateSlug(string name)
        {
            var rootSlug = StringUtils.ToSlug(name, 50); // Not based on WebDataAccess.Linking as it's not available to Upgrades.
            // Quotes are doubled because the slug is pasted into SQL string literals in the suffix
            // query.
            var sqlSlug = rootSlug.Replace("'", "''");

            // Slug might already exist from a prior failed upgrade, only part was undone so exclude.  Multiple attempts could get intended -4, but can't do anything about it.
            int? highestSuffixIndex = ctx.ExecuteScalar<int?>(@"SELECT TOP(1) -TRY_CAST(SUBSTRING(slug, len('" + sqlSlug + "') + 1, len(slug) - len('" + sqlSlug + @"')) AS INT) AS slugIndex
           FROM assessmenttype
           WHERE slug = '" + sqlSlug + "' or slug like '" + sqlSlug + @"-%'
           ORDER BY slugIndex DESC");

            // To generate a unique slug, we need to ensure it's not already in use
            // so if it is, add a numeric suffix that increments until it is unique
            if (highestSuffixIndex.HasValue)
            {
                // The query strips the root from each matching slug, casts the remainder to an
                // integer and negates it. An exact match gives '' → 0, and "root-2" gives "-2" →
                // -2 → 2. The highest value comes first. With only "root" present the result is 0,
                // giving "root-1". With "root-2" present the result is "root-3". With no match the
                // query returns no row and the bare root is kept.
                rootSlug = rootSlug + "-" + (highestSuffixIndex + 1);
            }

            // The bare root slug is returned when no existing slug matches.
            return rootSlug;
        }

        private void RemoveSdrIdColumnFromImageCapture()
        {
            // The index is dropped before the column because SQL Server refuses to drop an indexed
            // column.
            ctx.FindAndDropIndex("ImageCapture", "sdrId");
            ctx.DropColumn("ImageCapture", "sdrId", "dbo");
        }

        private void RemoveDicomSupport()
        {
            // The table and the two related columns are dropped without any check for existing
            // data.
            ctx.DropTable("DicomStorageRequest", "dbo");
            ctx.DropColumn("PatientIdentifierType", "dicomAssigningAuthority", "dbo");
            ctx.DropColumn("Unit", "stationAETitle", "dbo");
        }

        private void MigrateOrganisationSettingsFile()
        {
            // this upgrade only changes xml file...
            XmlDocument doc = null;
            // The path stays empty when there is no data root, but doc then stays null and the
            // method returns before Save.
            var orgSettingFile = string.Empty;

            if (ctx.DataRootDirectory != null)
            {
                orgSettingFile = Path.Combine(ctx.DataRootDirectory, "Settings", "OrganisationSettings.xml");
                Log.Info("Looking for org settings file in: " + orgSettingFile);

                if (!File.Exists(orgSettingFile))
                {
                    Log.Warn("Unable to locate the organisation setting XML file.");
                    return;
                }

                doc = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities referenced
                // by the file.
                doc.XmlResolver = null;
                doc.Load(orgSettingFile);
            }

            // This catches a null DataRootDirectory, the one path that leaves doc unset without
            // returning earlier.
            if (doc == null)
            {
                Log.Warn("Unable to locate the organisation setting XML file.");
                return;
            }

            var authenticationMode = doc.SelectSingleNode("//AuthenticationMode");
            if (authenticationMode != null)
            {
                AuthenticationMode auth;
                // An unparseable value falls back to PasswordRequired, which yields "false" below.
                if (!Enum.TryParse(authenticationMode.InnerText, out auth))
                {
                    auth = AuthenticationMode.PasswordRequired;
                }

                // Any recognised mode other than PasswordRequired maps to automatic sign-on,
                // written as "true".
                var isAutomatic = auth != AuthenticationMode.PasswordRequired;
                // Removal goes through the root element, so this expects AuthenticationMode to be
                // a direct child of the root.
                doc.DocumentElement.RemoveChild(authenticationMode);
                var autoLogOn = doc.CreateElement("AutomaticSignOnUsingWindowsCredentials");
                // bool.ToString gives "True" or "False", so it is lowercased to "true" or "false".
                autoLogOn.InnerText = isAutomatic.ToString().ToLowerInvariant();
                doc.DocumentElement.AppendChild(autoLogOn);
            }

            // and then move this section to the end of document...
            var sectionToMove = doc.SelectNodes("//AssessmentSummaryMeasurementOptions/*");
            // The children keep their relative order and end up as the last children of the root,
            // while the AssessmentSummaryMeasurementOptions element itself stays where it was.
            foreach (XmlNode node in sectionToMove)
            {
                node.ParentNode.RemoveChild(node);
                doc.DocumentElement.AppendChild(node);
            }

            // The changes are written back over the same file that was loaded.
            doc.Save(orgSettingFile);
        }

        /// <summary>
        /// Only rows whose maxValue is still NULL are touched, so limits set earlier are kept and a
        /// rerun changes nothing.
        /// </summary>
        private void SetCorrectFieldLengthMaxLengthConstraints()
        {
            // Set the default maximum value for default types, only these should be null.

            // Woundinformation
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=128 WHERE id='0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF' AND maxValue IS NULL");    // Aboriginal
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=128 WHERE id='3D0AEF97-E856-47C4-A733-BA88E4DCDDAB' AND maxValue IS NULL");    // Candida
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=128 WHERE id='0B532097-80AC-4918-BDAB-B40F51B16188' AND maxValue IS NULL");    // Material Name
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=128 WHERE id='5EEB1366-52A0-41A6-9BFB-555D560D9844' AND maxValue IS NULL");    // Source
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=255 WHERE id='5B12B58F-3FAE-4A86-99A9-7E380850C155' AND maxValue IS NULL"); // ARNR
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=255 WHERE id='3BF96B00-3DED-4280-976E-F055863DCF61' AND maxValue IS NULL"); // Characteristics
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=255 WHERE id='20B81185-B21C-4131-B511-C864404B1F7B' AND maxValue IS NULL"); // Treatment
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=255 WHERE id='EFF5DF6F-E469-4F6C-AE6E-566217C850DE' AND maxValue IS NULL"); // Aetiology
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=50 WHERE id='71DB4E37-9A55-48C8-A465-F8F8B745300A' AND maxValue IS NULL"); // Treatment Status
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=255 WHERE id='AF4CF6EA-4FFF-4B23-9B8D-D453EC66397B' AND maxValue IS NULL"); // Episode Location
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=50 WHERE id='1A5CD84F-DAB5-48C9-88C7-10C5C505CA2D' AND maxValue IS NULL"); // Pressure Grade
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=50 WHERE id='D4DD281F-6875-4EE7-81BA-B4B0F764CF38' AND maxValue IS NULL"); // Healing Phases
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue=50 WHERE id='ECFB8100-63B5-4507-86A9-031506619CFC' AND maxValue IS NULL"); // Tissue Type
        }

        private void DropAreaReductionFeature()
        {
            ctx.DropColumn("WoundGraph", "isAreaReductionVisible", "dbo");
        }

        private void AddIsTraceableColumn()
        {
            // The old type column is dropped, and every existing capture gets isTraceable = 1 from
            // the default.
            ctx.DropColumn("ImageCapture", "type", "dbo");
            ctx.ExecuteNonQuery(@"ALTER TABLE ImageCapture ADD isTraceable bit NOT NULL DEFAULT 1");
        }

        private void AddApplicationRightsColumn()
        {
            // Every existing row gets 5 from the default, and the two updates then override it.
            // Because the type = 0 update runs last, a row matching both conditions ends at 7.
            ctx.ExecuteNonQuery("ALTER TABLE AssessmentType ADD applicationRights SMALLINT NOT NULL DEFAULT 5");
            ctx.ExecuteNonQuery("UPDATE AssessmentType SET applicationRights = 2 WHERE id = '4B049224-B628-48BD-9B0A-898BFCADA057'");
            ctx.ExecuteNonQuery("UPDATE AssessmentType SET applicationRights = 7 WHERE type = 0");
        }

        private void AddImageFormatTable()
        {
            // Fixed ids give each upgraded database the same ImageFormat keys.
            var silhouetteStarId = new Guid("5BAABA0F-23F7-45B4-AFD6-CFE896DE25D8");
            var silhouetteLiteId = new Guid("A2BCAF2B-189B-4CB1-B237-D4DC770EFAD5");
            var silhouetteLitePlusId = new Guid("FF6FECC4-089B-431F-BC8B-32E1B0395458");

            // Create ImageFormat table
            ctx.ExecuteNonQuery(@"CREATE TABLE ImageFormat(
	                                id uniqueidentifier NOT NULL,
	                                format int NOT NULL,
	                                allowTracing bit NOT NULL,
	                                hasLaserDetection bit NOT NULL,
                                  showInBucket bit NOT NULL,
	                                description nvarchar(255) NOT NULL,
	                                modSyncState int NOT NULL,
	                                isDeleted bit NOT NULL,
	                                serverChangeDate datetime NOT NULL
                                )");
            // The defaults are added before the inserts so those inserts can leave out
            // modSyncState, isDeleted and serverChangeDate.
            ctx.ExecuteNonQuery(@"ALTER TABLE ImageFormat ADD CONSTRAINT PK_ImageFormat PRIMARY KEY (id)");
            ctx.ExecuteNonQuery("ALTER TABLE ImageFormat ADD CONSTRAINT DF_ImageFormat_id DEFAULT newid() for id");
            ctx.ExecuteNonQuery("ALTER TABLE ImageFormat ADD CONSTRAINT DF_ImageFormat_modSyncState DEFAULT (2) FOR modSyncState");
            ctx.ExecuteNonQuery("ALTER TABLE ImageFormat ADD CONSTRAINT DF_ImageFormat_serverChangeDate DEFAULT getdate() for serverChangeDate");
            ctx.ExecuteNonQuery("ALTER TABLE ImageFormat ADD CONSTRAINT DF_ImageFormat_isDeleted DEFAULT (0) FOR isDeleted");

            // Populate ImageFormat data
            ctx.ExecuteNonQuery($"INSERT INTO ImageFormat(id, format, allowTracing, hasLaserDetection, showInBucket, description) VALUES ('{silhouetteStarId}', 0, 1, 1, 1, 'SilhouetteStar')");
            ctx.ExecuteNonQuery($"INSERT INTO ImageFormat(id, format, allowTracing, hasLaserDetection, showInBucket, description) VALUES ('{silhouetteLiteId}', 1, 0, 0, 0, 'SilhouetteLite')");
            ctx.ExecuteNonQuery($"INSERT INTO ImageFormat(id, format, allowTracing, hasLaserDetection, showInBucket, description) VALUES ('{silhouetteLitePlusId}', 2, 1, 0, 0, 'SilhouetteLite+')");

            // Remove old format column and add new FK
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD imageFormatFk uniqueidentifier NULL");

            // Captures whose old format code is not 0, 1 or 2 keep a NULL key, which makes the
            // following NOT NULL alter fail.
            ctx.ExecuteNonQuery(@"UPDATE ImageCapture SET imageFormatFk = ImageFormat.id FROM ImageCapture INNER JOIN ImageFormat ON ImageCapture.format = ImageFormat.format");

            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN imageFormatFk uniqueidentifier NOT NULL");

            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT [FK_ImageCapture_ImageFormat] FOREIGN KEY ([imageFormatFk]) REFERENCES [ImageFormat] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;");

            // The old format column is dropped only after the new key has been filled and
            // constrained.
            ctx.DropColumn("ImageCapture", "format", "dbo");
        }

        private void DropTissueTypeColumnsFromOutlineTable()
        {
            // this file may already have been updated so need to check if col already exists
            // also check for data in an earlier version DB
            if (ctx.IsCreatingNewDatabase)
                return;

            // The step does nothing when the isTissueFragment column is already absent, so a
            // database that was already altered passes through.
            var o = ctx.ExecuteScalar<object>("SELECT 1 FROM information_schema.columns WHERE TABLE_NAME = 'Outline' AND COLUMN_NAME = 'isTissueFragment'");
            if (o == null)
                return;

            var usage = ctx.ExecuteScalar<int>("SELECT COUNT(id) FROM Outline WHERE isTissueFragment = 1");

            // Any outline flagged as a tissue fragment aborts the upgrade before any column is
            // dropped.
            if (usage != 0)
                throw new TissueTypeDataNotSupportedException();

            // The column's default constraint must be removed before DropColumn can succeed.
            ctx.DropDefault("Outline", "isTissueFragment");
            ctx.DropColumn("Outline", "isTissueFragment", "dbo");
            ctx.DropColumn("Outline", "tissueTypeA", "dbo");
            ctx.DropColumn("Outline", "tissueTypeB", "dbo");
            ctx.DropColumn("Outline", "tissueTypeAPercentage", "dbo");
            ctx.DropColumn("Outline", "tissueTypeBPercentage", "dbo");
        }

        private void LowercaseBooleanNoteFieldValues()
        {
            // This selects wound attribute values whose attribute type has data type 104; rows of
            // other types are left untouched.
            object[][] woundAttributes = ctx.ExecuteQuery(@"SELECT woundattribute.id, woundattribute.value
                                                           FROM WoundAttribute AS woundattribute 
                                                           INNER JOIN AttributeType AS attributetype ON attributetype.id = woundattribute.attributeTypeFk
                                                           WHERE attributetype.dataType = 104");

            // The null and empty checks skip the update loop when no matching rows exist.
            if (woundAttributes != null && woundAttributes.Any())
            {
                foreach(var data in woundAttributes)
                {
                    var woundAttributeId = (Guid)data[0];
                    // ToLower uses the current culture. For example, "True" becomes "true" before
                    // it is written back by id.
                    var woundAttributeValue = ((string)data[1]).ToLower();

                    ctx.ExecuteNonQuery("UPDATE WoundAttribute SET value = @woundAttributeValue WHERE id = @woundAttributeId",
                        new Dictionary<string, object>() { { "@woundAttributeId", woundAttributeId }, { "@woundAttributeValue", woundAttributeValue } });
                }
            }

            // The same lowercasing is repeated for patient attributes, which live in a separate
            // table.
            object[][] patientAttributes = ctx.ExecuteQuery(@"SELECT patientattribute.id, patientattribute.value
                                                             FROM PatientAttribute AS patientattribute 
                                                             INNER JOIN AttributeType AS attributetype ON attributetype.id = patientattribute.attributeTypeFk
                                                             WHERE attributetype.dataType = 104");

            if (patientAttributes != null && patientAttributes.Any())
            {
                foreach(var data in patientAttributes)
                {
                    var patientAttributeId = (Guid) data[0];
                    var patientAttributeValue = ((string)data[1]).ToLower();

                    ctx.ExecuteNonQuery("UPDATE PatientAttribute SET value = @patientAttributeValue WHERE id = @patientAttributeId",
                        new Dictionary<string, object> { { "@patientAttributeId", patientAttributeId }, { "@patientAttributeValue", patientAttributeValue } });
                }
            }
        }

        private void RemoveDateTimeNoteFieldSupport()
        {
            // This retypes every attribute type with data type 58 to 61 and leaves the stored
            // attribute values unchanged.
            ctx.ExecuteNonQuery("UPDATE AttributeType SET dataType = 61 WHERE dataType = 58");
        }
    }
}
