/*
 * Moves a database from schema 173 to 174 by running a fixed sequence of steps from Run against
 * the shared DatabaseUpgradeItem context. Most steps drop tables, columns, defaults or
 * constraints. Others reshape ViewLog, the Device links and the staff-group rights bit fields.
 * OnMissingUpgradePrecondition is a separate check: when an existing database has two or more
 * active patient identifier types, it requires a mapping file under the data root.
 * MigratePatientIdentifiers later loads that file to pick the type that becomes Patient.domainId,
 * and the other types become patient attributes. Several steps act only when ctx.IsServer is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using log4net;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V173_V174_Upgrades
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(V173_V174_Upgrades));
        /// <summary>
        /// Upgrade context supplied by the caller; every step runs its queries and schema helpers
        /// through it.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;

        public V173_V174_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Steps run in the listed order, and later steps depend on earlier ones, as noted where it
        /// matters.
        /// </summary>
        public void Run()
        {
            AddAdditionalValidationOptionsForTextNoteFields();

            SimplifyViewLog();

            DropFakeTimezoneSupport();

            RemoveUnusedStaffGroupPermissions();

            // Runs before RemoveIntegrationFunctionality, which drops the CalibrationCheck table
            // that this step still alters by removing its deviceFk constraint and column.
            RemoveDeviceTable();

            RemoveIntegrationFunctionality();

            MigratePatientIdentifiers();

            AllowWoundsToHaveNoLabelAssigned();

            DeleteGaltetecImporterUserAndStaffGroup();

            PhysicallyDeleteInactiveOtherAttributeLookup();
        }

        /// <summary>
        /// Decides whether the patient identifier migration has what it needs. A new database, or
        /// one with zero or one active identifier type, needs nothing. With two or more types, a
        /// mapping file must exist and pass IsMappingFileComplete for the active type ids;
        /// otherwise PatientIdentifierMapping is returned. A file that fails the check is deleted.
        /// For example, three active types and no file yield PatientIdentifierMapping.
        /// </summary>
        public MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            if (ctx.IsCreatingNewDatabase)
                return Framework.MissingUpgradePrecondition.None;

            // Only rows not flagged deleted count. MigratePatientIdentifiers uses the same filter,
            // so both see the same set of types.
            var patientIdentifierTypes = ctx.ExecuteQuery("SELECT id FROM PatientIdentifierType WHERE isDeleted = 0")
                                            .Select(row => (Guid)row.First()).ToArray();

            if (patientIdentifierTypes.Length <= 1)
            {
                Log.Info("There is at most a single patient identifier type to upgrade.");
                return Framework.MissingUpgradePrecondition.None;
            }

            var service = new PatientIdentifierUpgradeService(ctx.DataRootDirectory);

            if (service.MappingFileExists() == false)
            {
                Log.InfoFormat("There are multiple ({0}) patient identifier types and no mapping file exits.", patientIdentifierTypes.Length);
                return Framework.MissingUpgradePrecondition.PatientIdentifierMapping;
            }

            if (service.IsMappingFileComplete(patientIdentifierTypes) == false)
            {
                service.DeleteMappingFileIfExists();
                Log.InfoFormat("There are multiple ({0}) patient identifier types and the mapping file is invalid.", patientIdentifierTypes.Length);
                return Framework.MissingUpgradePrecondition.PatientIdentifierMapping;
            }

            Log.InfoFormat("There are multiple ({0}) patient identifier types and the mapping file exists and is valid.", patientIdentifierTypes.Length);
            return Framework.MissingUpgradePrecondition.None;
        }

        private void AllowWoundsToHaveNoLabelAssigned()
        {
            // Makes woundIndex nullable; existing values stay as they are.
            ctx.ExecuteNonQuery("ALTER TABLE Wound ALTER COLUMN woundIndex INT NULL");
        }

        /// <summary>
        /// Normalises an optional text value for a SQL parameter. DBNull passes through and a
        /// non-empty string is returned unchanged. Anything else (null, an empty string or a
        /// non-string) becomes DBNull. For example, "" gives DBNull and "abc" gives "abc".
        /// </summary>
        private static object ConvertEmptyStringToNull(object value)
        {
            if (DBNull.Value == value)
                return value;

            if (!string.IsNullOrEmpty(value as string))
                return value;

            return DBNull.Value;
        }

        /// <summary>
        /// Replaces the PatientIdentifier tables. Patient always gets a nullable domainId column.
        /// With one active type, that type's values go there. With several, the type named by the
        /// mapping file goes there, and each other type becomes an AttributeType whose identifier
        /// rows become PatientAttribute rows. The identifier tables and the Unit link column are
        /// then dropped, so any identifier not copied by that point is gone.
        /// </summary>
        private void MigratePatientIdentifiers()
        {
            Log.Info("Migrating patient identifier types.");

            var patientIdentifierTypes = ctx.ExecuteQuery("SELECT id, label, validationRegex, validationMessage FROM PatientIdentifierType WHERE isDeleted = 0");
            // Added before the branch so the column exists even when there are no types to
            // migrate.
            ctx.ExecuteNonQuery("ALTER TABLE Patient ADD domainId NVARCHAR(128) NULL");

            if (patientIdentifierTypes.Length == 0)
            {
                Log.Info("There are no patient identifier types to migrate.");
            }
            else if (patientIdentifierTypes.Length == 1)
            {
                Log.Info("There is only a single patient identifier type. This will be migrated to the domainId column on the Patient table.");
                // The only type becomes domainId, and no attribute types are created in this case.
                MigratePatientIdentifierToPatientDomainId(patientIdentifierTypes[0]);
            }
            else
            {
                var service = new PatientIdentifierUpgradeService(ctx.DataRootDirectory);
                // OnMissingUpgradePrecondition returns PatientIdentifierMapping when this file is
                // missing or incomplete and there are two or more active types.
                var mapping = service.LoadMapping();
                // Finds the active type whose id equals mapping.Id. Null means the mapped type is
                // deleted or absent, which stops the upgrade with an exception below.
                var domainIdPatientIdentifierType = patientIdentifierTypes.Select(patientIdentifierType => new { patientIdentifierType, id = (Guid)patientIdentifierType[0] })
                                                                          .Where(a => mapping.Id == a.id)
                                                                          .Select(a => a.patientIdentifierType)
                                                                          .SingleOrDefault();

                if (domainIdPatientIdentifierType == null)
                    throw new ApplicationException($"The Patient Identifier mapping file contains Id:'{mapping.Id}' Label:'{mapping.Label}'. However this record does not exist in the database.");

                var domainIdPatientIdentifierTypeId = (Guid)domainIdPatientIdentifierType[0];
                // All remaining active types, in query order. Each one's list position becomes the
                // index used for its variable name and orderIndex in
                // CreateAttributeTypesForPatientIdentifierTypes.
                var otherPatientIdentifierTypes = patientIdentifierTypes.Select(item => new { item, id = (Guid)item[0] })
                                                                        .Where(a => a.id != domainIdPatientIdentifierTypeId)
                                                                        .Select(a => a.item)
                                                                        .ToList();
                Log.Info($"Patient identifier type Id:'{mapping.Id}' Label:'{mapping.Label}' will be migrated to the domainId column on the Patient table.");
                MigratePatientIdentifierToPatientDomainId(domainIdPatientIdentifierType);
                CreateAttributeTypesForPatientIdentifierTypes(otherPatientIdentifierTypes);
                // The attribute types must exist before this query's rows are inserted, because
                // each PatientAttribute row uses the identifier type id as its attributeTypeFk.
                var patientIdentifiers = ctx.ExecuteQuery("SELECT patientFk, value, patientIdentifierTypeFk FROM PatientIdentifier WHERE patientIdentifierTypeFk <> @patientIdentifierTypeId AND isDeleted = 0",
                                                          new Dictionary<string, object> { { "patientIdentifierTypeId", domainIdPatientIdentifierTypeId } });

                CreatePatientAttributes(patientIdentifiers);
            }

            Log.Info("Finished migrating patient identifier types.");

            // Drop order: first the Unit constraint and column pointing at PatientIdentifierType,
            // then PatientIdentifier, whose patientIdentifierTypeFk refers to the types, and only
            // then the type table itself.
            ctx.DropConstraint("Unit", "FK_Unit_PatientIdentifierType");
            ctx.DropColumn("Unit", "patientIdentifierTypeFk");
            ctx.DropTable("PatientIdentifier");
            ctx.DropTable("PatientIdentifierType");
        }

        /// <summary>
        /// Inserts one PatientAttribute per identifier row, with columns read as patientFk, value
        /// and patientIdentifierTypeFk. Each row id comes from GuidDeterministic.Create over the
        /// text "patientId|typeId", so the same patient and type always produce the same id.
        /// </summary>
        private void CreatePatientAttributes(IReadOnlyList<object[]> patientIdentifiers)
        {
            foreach (var record in patientIdentifiers)
            {
                var patientId = (Guid)record[0];
                var identifier = (string)record[1];
                var patientIdentifierTypeId = (Guid)record[2];
                var patientAttributeId = GuidDeterministic.Create($"{patientId}|{patientIdentifierTypeId}");
                // attributeTypeFk is the identifier type id itself, which matches the ids given to
                // the new AttributeType rows.
                ctx.ExecuteNonQuery(@"INSERT INTO [dbo].[PatientAttribute] ([id], [patientFk], [attributeTypeFk], [value])
                VALUES (@patientAttributeId, @patientId, @attributeTypeId, @value)",
                                    new Dictionary<string, object>
                                    {
                                        { "@patientAttributeId", patientAttributeId },
                                        { "@patientId", patientId },
                                        { "@attributeTypeId", patientIdentifierTypeId },
                                        { "@value", identifier },
                                    });
            }
        }

        /// <summary>
        /// Creates one visible, optional text AttributeType per remaining identifier type in one
        /// fixed attribute set. Each reuses the type's id and label, along with its regex and
        /// message, with blank text stored as NULL. The new types are appended after the set's
        /// current highest orderIndex.
        /// </summary>
        private void CreateAttributeTypesForPatientIdentifierTypes(IReadOnlyList<object[]> patientIdentifierTypes)
        {
            // Highest orderIndex among the set's non-deleted types. The orderIndex for position i
            // is max + i + 1, so with a max of 7, two types get 8 and 9.
            var maxOrderIndex = ctx.ExecuteScalar<int>("select max(orderIndex) from AttributeType where isDeleted = 0 and attributeSetFk = '32DFA864-1171-4BCD-95B3-B194102EA4C3'");

            for (var i = 0; i < patientIdentifierTypes.Count; i++)
            {
                var record = patientIdentifierTypes[i];
                var id = (Guid)record[0];
                var label = record[1];
                var regex = ConvertEmptyStringToNull(record[2]);
                var regexMessage = ConvertEmptyStringToNull(record[3]);
                // Variable names are numbered by list position: details_patient_identifier_0,
                // details_patient_identifier_1 and so on.
                var baseName = $"details_patient_identifier_{i}";
                const int attributeDatatypeText = 231;
                var attributeSetId = "32DFA864-1171-4BCD-95B3-B194102EA4C3";
                var orderIndex = maxOrderIndex + i + 1;
                var attributeFieldwidth = 2;
                var attributeMaxValue = 128;

                ctx.ExecuteNonQuery(
                    @"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, isRequired, isVisible, orderIndex, variableName, fieldWidth, maxValue, validationRegex, validationErrorMessage) VALUES (@attributeTypeId, @name, @dataType, @attributeSetFk, @required, @visible, @orderIndex, @variableName, @fieldWidth, @maxValue, @regex, @regexMessage)",
                    new Dictionary<string, object>
                    {
                        { "@attributeTypeId", id },
                        { "@name", label },
                        { "@dataType", attributeDatatypeText },
                        { "@attributeSetFk", attributeSetId },
                        { "@required", 0 },
                        { "@visible", 1 },
                        { "@orderIndex", orderIndex },
                        { "@variableName", baseName },
                        { "@fieldWidth", attributeFieldwidth },
                        { "@maxValue", attributeMaxValue },
                        { "@regex", regex }, { "@regexMessage", regexMessage },
                    });

                Log.Info($"Created AttributeType Id:'{id}' with Variable:'{baseName}' in Attribute Set '{attributeSetId}' to store Patient Identifier Type '{label}'.");
            }
        }

        /// <summary>
        /// Copies one identifier type's label, regex and message onto the AttributeType with id
        /// PatientAttributeTypes.PatientId, storing blank text as NULL. It then writes each
        /// non-deleted identifier value of that type into Patient.domainId, one UPDATE per row. A
        /// patient with no such identifier keeps domainId NULL.
        /// </summary>
        private void MigratePatientIdentifierToPatientDomainId(object[] record)
        {
            var patientIdentifierTypeId = record[0];
            var label = record[1];
            object regex = ConvertEmptyStringToNull(record[2]);
            object message = ConvertEmptyStringToNull(record[3]);
            ctx.ExecuteNonQuery("UPDATE AttributeType SET name=@label, validationRegex=@regex, validationErrorMessage=@message WHERE id=@id",
                                new Dictionary<string, object>
                                {
                                    { "@id", PatientAttributeTypes.PatientId },
                                    { "@label", label },
                                    { "@regex", regex },
                                    { "@message", message },
                                });
            var patientIdentifiers = ctx.ExecuteQuery("SELECT patientFk, value FROM PatientIdentifier WHERE patientIdentifierTypeFk = @patientIdentifierTypeId and isDeleted = 0",
                                                      new Dictionary<string, object> { { "patientIdentifierTypeId", patientIdentifierTypeId } });

            foreach (var patientIdentifier in patientIdentifiers)
            {
                var patientId = (Guid)patientIdentifier[0];
                var identifier = (string)patientIdentifier[1];
                ctx.ExecuteNonQuery("UPDATE Patient SET domainId = @domainId WHERE id = @patientId",
                                    new Dictionary<string, object> { { "@patientId", patientId }, { "@domainId", identifier } });
            }
        }

        /// <summary>
        /// On a server database, drops the integration tables in the listed order. Every database
        /// loses CalibrationCheck.
        /// </summary>
        private void RemoveIntegrationFunctionality()
        {
            if (ctx.IsServer)
            {
                ctx.DropTable("MedicalPractice");
                ctx.DropTable("SeriesEmailTemplateRecipient");
                ctx.DropTable("SeriesEmailTemplate");
                // Only rows with Type 1 survive, and after the type column is dropped the table
                // holds just those rows.
                ctx.ExecuteNonQuery("DELETE FROM EmailTemplate WHERE Type <> 1"); // keep system template
                ctx.DropColumn("EmailTemplate", "type");
                ctx.DropTable("EmailRecipient");
                ctx.DropTable("EmailAttachment");
                ctx.DropTable("Email");
                ctx.DropTable("ImageCaptureExportTemplate");
                ctx.DropTable("SeriesReportTemplate");
                ctx.DropTable("ReportFileCopyRequest");
                ctx.DropTable("AuditLogProcessed");
            }

            // Dropped on every database. RemoveDeviceTable has already removed its deviceFk
            // constraint and column.
            ctx.DropTable("CalibrationCheck");
        }

        /// <summary>
        /// Adds warnIfNotUnique only when the column is absent, so a second pass skips both the
        /// ALTER and the flag update for the one listed attribute type.
        /// </summary>
        private void AddAdditionalValidationOptionsForTextNoteFields()
        {
            if (ctx.ColumnExists("AttributeType", "warnIfNotUnique") == false)
            {
                ctx.ExecuteNonQuery("ALTER TABLE AttributeType ADD warnIfNotUnique BIT NOT NULL DEFAULT(0)");
                ctx.ExecuteNonQuery("UPDATE AttributeType SET warnIfNotUnique = 1 WHERE id = '0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF'");
            }
        }

        /// <summary>
        /// Turns ViewLog.objectId into a required patientFk that references Patient. Rows whose
        /// objectId matches no patient id are deleted first, or the foreign key could not be added.
        /// The new column is filled, objectId is dropped, and only then is patientFk made NOT NULL
        /// and constrained.
        /// </summary>
        private void SimplifyViewLog()
        {
            ctx.ExecuteNonQuery("DELETE ViewLog WHERE objectId NOT IN (SELECT id FROM Patient)");
            ctx.ExecuteNonQuery("ALTER TABLE ViewLog ADD patientFK UNIQUEIDENTIFIER NULL");
            ctx.ExecuteNonQuery("UPDATE ViewLog SET patientFk = objectId");
            ctx.ExecuteNonQuery("ALTER TABLE ViewLog DROP COLUMN objectId");
            ctx.ExecuteNonQuery("ALTER TABLE ViewLog ALTER COLUMN patientFK UNIQUEIDENTIFIER NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE ViewLog ADD CONSTRAINT FK_ViewLog_Patient FOREIGN KEY(patientFk) REFERENCES Patient(id)");
            ctx.ExecuteNonQuery("ALTER TABLE ViewLog ALTER COLUMN staffUserFk UNIQUEIDENTIFIER NOT NULL");
        }

        /// <summary>
        /// Cuts the references to Device shown here before dropping it: the deviceFk constraint and
        /// column on ImageCapture and CalibrationCheck, and the DeviceSynchronisation table. On
        /// servers, DevicePatient keeps the device's deviceId text instead of the key. Client
        /// databases drop DevicePatient entirely.
        /// </summary>
        private void RemoveDeviceTable()
        {
            var tables = new[] { "ImageCapture", "CalibrationCheck" };
            foreach (var table in tables)
            {
                // Constraint names follow FK_<table>_Device, for example FK_ImageCapture_Device.
                ctx.DropConstraint(table, "FK_" + table + "_Device");
                ctx.DropColumn(table, "deviceFk");
            }

            ctx.DropTable("DeviceSynchronisation");
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("ALTER TABLE DevicePatient ADD deviceId NVARCHAR(150) NULL");
                // Copies deviceId from the joined Device row while deviceFk still exists. The
                // column is made NOT NULL right after, which needs every row to have matched a
                // device.
                ctx.ExecuteNonQuery("UPDATE DevicePatient SET deviceId = d.deviceId FROM DevicePatient DP INNER JOIN Device D ON dp.deviceFk = d.id");
                ctx.ExecuteNonQuery("ALTER TABLE DevicePatient ALTER COLUMN deviceId NVARCHAR(150) NOT NULL");
                // The index on deviceFk and its constraint are removed before the column can be
                // dropped.
                ctx.FindAndDropIndex("DevicePatient", "deviceFk");
                ctx.DropConstraint("DevicePatient", "FK_DevicePatient_Device");
                ctx.DropColumn("DevicePatient", "deviceFk");
                ctx.ExecuteNonQuery("CREATE INDEX IX_DevicePatient_DeviceId ON DevicePatient(deviceId)");
                // Soft-deleted links are removed physically, then the isDeleted default and column
                // go, so the table has no deletion flag afterwards.
                ctx.ExecuteNonQuery("DELETE FROM DevicePatient WHERE isDeleted = 1");
                ctx.DropDefault("DevicePatient", "isDeleted");
                ctx.DropColumn("DevicePatient", "isDeleted");
            }
            else
            {
                ctx.DropTable("DevicePatient");
            }

            // Dropped last, after the references removed above.
            ctx.DropTable("Device");
        }

        private void DropFakeTimezoneSupport()
        {
            // The default goes before the column, because SQL Server will not drop a column that
            // still has a default constraint.
            ctx.DropDefault("StaffUser", "timeZoneId");
            ctx.DropColumn("StaffUser", "TimeZoneId");
        }

        /// <summary>
        /// Removes unused permission storage and clears rights bits in staffGroup. The unitRights
        /// update runs before the masking update, so the moved right is set before productRights
        /// loses bit 2048. Worked example: productRights 6144 (2048 + 4096) adds 16 to unitRights,
        /// then becomes 6144 &amp; 20480 = 4096. Bit 16 survives because the unitRights mask of 24
        /// keeps it.
        /// </summary>
        private void RemoveUnusedStaffGroupPermissions()
        {
            // Drop the Staff Group Report tables
            ctx.DropTable("StaffGroupReportPermission");

            // Drop the Staff Group General Rights column (that was never used)
            ctx.DropDefault("StaffGroup", "groupRights");
            ctx.DropColumn("StaffGroup", "groupRights");

            // Drop the Staff Group to Assessment Type rights (that was never used) 
            ctx.DropColumn("StaffGroupAssessmentType", "rights");

            // Move the .NET Management right to the User Administration right (because we're removing the .NET Management right)
            ctx.ExecuteQuery(@"UPDATE staffGroup SET unitRights = unitRights | 16 WHERE (productRights & 2048) = 2048");

            // Drop the .NET Management right that was never used from the product rights column
            // Drop the unused ReadOnly flag from the patient rights column
            // Drop the unused EditAssessmentOfDisabledProtocols flag from the patient rights column
            // Drop the unused EditAssessmentWhenWoundIsNotActive flag from the patient rights column
            // Drop the unused rights from the user rights column
            // Drop the unused ViewUsersFromOtherAffiliations and ViewUsersFromOtherUnits flags from the organization rights column
            // Drop the updated .NET Management right from the unit rights column
            // Drop the unused EditUnitOfEditedWound and EditWoundOfEditedUnit flags from the wound rights column
            // Drop the unused EditDetailsOfEditedAssessment flag from the assessment rights column
            ctx.ExecuteNonQuery(@"UPDATE staffGroup SET productRights = productRights & @productRightsMask, patientRights = patientRights & @patientRightsMask, userRights = userRights & @userRightsMask, organizationRights = organizationRights & @organizationRightsMask, unitRights = unitRights & @unitRightsMask, woundRights = woundRights & @woundRightsMask, assessmentRights = assessmentRights & @assessmentRightsMask",
                                new Dictionary<string, object>
                                {
                                    { "@productRightsMask", 20480 },
                                    { "@patientRightsMask", 28 },
                                    { "@userRightsMask", 8 },
                                    { "@organizationRightsMask", 152 },
                                    { "@unitRightsMask", 24 },
                                    { "@woundRightsMask", 7 },
                                    { "@assessmentRightsMask", 14 },
                                });
        }

        /// <summary>
        /// Soft-deletes one fixed staff group, its assessment-type rows and one fixed user.
        /// </summary>
        private void DeleteGaltetecImporterUserAndStaffGroup()
        {
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET isDeleted = 1 WHERE id = '8e8588b4-8c60-4090-99aa-a10b705f9150'");
            ctx.ExecuteNonQuery("UPDATE StaffGroupAssessmentType SET isDeleted = 1 WHERE staffGroupFk = '8e8588b4-8c60-4090-99aa-a10b705f9150'");

            // We can't purge real user's details because of history contraints.  Instead we delete the user and set the password to 20 random characters
            // so that it's almost imposible to log in.
            var buffer = new byte[20];
            using (var generator = RandomNumberGenerator.Create())
                generator.GetBytes(buffer);
            // The password becomes the 20 random bytes, passed as a binary parameter.
            ctx.ExecuteNonQuery("UPDATE StaffUser SET isDeleted = 1, password = @password WHERE id = '43cea529-3a6b-45d6-9e89-b2f52b69709b'", new Dictionary<string, object> { { "@password", buffer } });
        }

        /// <summary>
        /// Removes the row only if it is already flagged deleted; an active row with that id stays.
        /// </summary>
        private void PhysicallyDeleteInactiveOtherAttributeLookup()
        {
            // We need to delete this attribute type because in the new schema we unix timestamps to determine modified change.
            // The reason for doing this is because it will cause longer term we won't migrate updated data previously deleted.
            // Reprocessing of deleted records is unlikely to ever happen.
            ctx.ExecuteNonQuery("DELETE FROM AttributeLookup WHERE id = 'DA982FDA-0E30-DC11-AEAD-0017A4363EE8' AND isDeleted = 1");
        }
    }
}
