/*
 * Upgrades a SQL Server database schema and its data for one release, and reorganises protocol
 * folders and zip archives on disk. Run adds new columns, tables and foreign keys first, then
 * migrates rows into them, then drops old columns and tables and tightens nullability and
 * constraints. That order matters because each migration reads columns the cleanup later removes
 * and fills columns the cleanup later makes NOT NULL. Every database call goes through one shared
 * upgrade context, and the protocol root directory set in the constructor is shared by the
 * folder-moving and archive-repacking steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtetec.Compression.SdrZip;
using Galtetec.Compression.Zip;
using Silhouette.Common;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Handles miscellaneous database upgrades.
    /// </summary>
    internal class MiscDatabaseUpgrades
    {
        /// <summary>
        /// Upgrade context through which every query, scalar read, non-query and default drop runs;
        /// it also reports whether a new database is being created and where the data root lies.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;
        /// <summary>
        /// Folder holding the protocol folders and protocol zip archives. It stays null when the
        /// context has no data root, and Path.Combine throws on a null argument, so migrating
        /// existing protocols needs a data root.
        /// </summary>
        private readonly string protocolRootDirectory;

        /// <summary>
        /// Keeps the context and derives the protocol directory once; a data root of C:\Data, for
        /// example, gives C:\Data\Protocols.
        /// </summary>
        public MiscDatabaseUpgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
            if (this.ctx.DataRootDirectory != null)
            {
                this.protocolRootDirectory = Path.Combine(this.ctx.DataRootDirectory, "Protocols");
            }
        }

        /// <summary>
        /// Run the upgrade.
        /// </summary>
        public void Run()
        {
            // The columns and tables added here are written by the migrations, so this step must
            // come first.
            this.AddNewFeaturesToSchema();
            // Migration must precede cleanup: it reads ImageCapture.deviceId,
            // ProtocolItem.protocolVersionFk and resultName, ProtocolFlow.isDefault,
            // Series.isProtocol and PatientOrganisation, all of which CleanupSchema removes.
            this.MigrateExistingData();
            // Makes the newly filled foreign keys NOT NULL and constrained, which fails if any
            // migrated row was left null.
            this.CleanupSchema();
        }

        /// <summary>
        /// Add schema changes that reflect the new schema for this release.
        /// </summary>
        private void AddNewFeaturesToSchema()
        {
            //baselineSeriesFk
            this.ctx.ExecuteNonQuery("alter table Wound add baselineSeriesFk uniqueidentifier null");
            // The foreign key is added in its own statement once the column exists. With NO
            // ACTION, deleting or rekeying a Series row is rejected while a wound still points at
            // it as its baseline.
            this.ctx.ExecuteNonQuery("ALTER TABLE Wound ADD CONSTRAINT FK_Wound_Series FOREIGN KEY (baselineSeriesFk) REFERENCES Series(id)ON UPDATE  NO ACTION ON DELETE  NO ACTION ");
            //deviceFk
            this.ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD deviceFk UNIQUEIDENTIFIER NULL");
            //cameraFk
            this.ctx.ExecuteNonQuery("alter table ImageCapture add cameraFk uniqueidentifier null");

            //variableName
            this.ctx.ExecuteNonQuery("ALTER TABLE AttributeType ADD variableName NVARCHAR(50) NULL");

            //Unit.powerFrequency
            this.ctx.ExecuteNonQuery("ALTER TABLE Unit ADD powerFrequency INT NOT NULL DEFAULT(0)");

            //AttributeSetValidation
            this.ctx.ExecuteNonQuery(@"CREATE TABLE AttributeSetValidation
                                 (
                                   id uniqueidentifier NOT NULL DEFAULT (newid()) CONSTRAINT PK_AttributeSetValidation PRIMARY KEY,
	                                 attributeSetFk uniqueidentifier NOT NULL CONSTRAINT FK_AttributeSetValidation_AttributeSet1 REFERENCES AttributeSet(id),
                                 	 validationExpression nvarchar(4000) NOT NULL,
	                                 validationErrorMessage nvarchar(128) NOT NULL,
	                                 displayAttributeTypeFk uniqueidentifier NOT NULL CONSTRAINT FK_AttributeSetValidation_AttributeType1 REFERENCES AttributeType(id),
	                                 evaluationOrder int NOT NULL,
	                                 modSyncState int NOT NULL DEFAULT ((2)),
	                                 serverChangeDate datetime NOT NULL DEFAULT (getdate()),
	                                 isDeleted bit NOT NULL DEFAULT ((0))
                                  )");

            //persistValueRule
            this.ctx.ExecuteNonQuery("alter table AttributeType add persistValueRule nvarchar(256) null");

            //Series.protocolFk
            this.ctx.ExecuteNonQuery("ALTER TABLE Series ADD protocolFK UNIQUEIDENTIFIER NULL");
            // Filled later by MigrateProtocolBasedSeries, but only for series flagged as protocol
            // series, and never made NOT NULL in this class.
            this.ctx.ExecuteNonQuery("ALTER TABLE Series ADD CONSTRAINT [FK_Series_Protocol] FOREIGN KEY ([protocolFk]) REFERENCES [Protocol] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION");

            //ProtocolItem.protocolFk
            this.ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem ADD protocolFk UNIQUEIDENTIFIER NULL");
            // Starts nullable because existing items only know their ProtocolVersion;
            // MigrateProtocolWorkflowData fills it and CleanupSchema then makes it NOT NULL.
            this.ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem ADD CONSTRAINT [FK_ProtocolItem_Protocol] FOREIGN KEY ([protocolFk]) REFERENCES [Protocol] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");

            //CalibrationCheck. cameraFk, staffFk, deviceFk
            this.ctx.ExecuteNonQuery(@"alter table CalibrationCheck add blobLocations nvarchar(256) not null constraint DF__CalibrationCheck__blobLocation default ''");
            // These three keys start nullable and are filled by TidyUpCalibrationData;
            // CleanupSchema later makes all three NOT NULL, with foreign keys to Device, Camera
            // and Staff.
            this.ctx.ExecuteNonQuery("alter table CalibrationCheck add cameraFk uniqueidentifier null");
            this.ctx.ExecuteNonQuery("alter table CalibrationCheck add staffFk uniqueidentifier null");
            this.ctx.ExecuteNonQuery("alter table CalibrationCheck add deviceFk uniqueidentifier null");

            //Patient unitFk
            this.ctx.ExecuteNonQuery("ALTER TABLE Patient ADD unitFk UNIQUEIDENTIFIER NULL");
            // Filled from PatientOrganisation by MigratePatientData and made NOT NULL in
            // CleanupSchema, after which PatientOrganisation is dropped.
            this.ctx.ExecuteNonQuery("ALTER TABLE Patient ADD CONSTRAINT FK_Patient_Unit FOREIGN KEY (unitFk) REFERENCES Unit(id) ON DELETE NO ACTION ON UPDATE NO ACTION");
        }

        /// <summary>
        /// Migrate existing data to new schema
        /// </summary>
        private void MigrateExistingData()
        {
            //StaffGroup: Migrate patient and organization rights out of ProductRights flags variable.
            this.ctx.ExecuteQuery(@"update staffgroup
        set patientRights = (patientRights | 67108864), organizationRights = (organizationRights | 8 | 16 | 32 | 64 | 128 | 256)
        where (productRights & 64) <> 0");

            //ImageCapture: Migrate deviceId to deviceFk
            var deviceIds = this.ctx.ExecuteQuery(@"SELECT d.id, d.deviceId, d.type FROM Device AS d WHERE d.isDeleted = 0")
                .Select(device => new {id = (Guid) device[0], deviceId = (string) device[1], deviceType = (DeviceType) device[2]}).ToList();

            // Walks every image capture, deleted or not, and points its new deviceFk at a Device
            // row. The device list above was loaded once from undeleted devices, so matching
            // happens in memory rather than with a query per capture.
            foreach (var imageCapture in this.ctx.ExecuteQuery(@"SELECT ic.id, ic.deviceId, ic.type FROM imageCapture AS IC"))
            {
                Guid imageCaptureId = (Guid) imageCapture[0];
                string deviceId = (string) imageCapture[1];
                // Every capture is matched against devices of type SilhouetteStar.
                DeviceType deviceType = DeviceType.SilhouetteStar;

                // FirstOrDefault yields Guid.Empty when no cached device has both this type and a
                // deviceId equal to the capture's. C# string equality is ordinal and
                // case-sensitive, so ABC and abc do not match.
                Guid deviceRowId = deviceIds.Where(d => (d.deviceId == deviceId) && (d.deviceType == deviceType)).Select(d => d.id).FirstOrDefault();
                if (deviceRowId == Guid.Empty)
                {
                    // The new id is generated from the deviceId joined with the enum name;
                    // deviceId ABC, for example, gives the input "ABC-SilhouetteStar".
                    deviceRowId = HelperMethods.GeneratePseudoGuid(deviceId + "-" + deviceType);
                    // The same @deviceId parameter fills both deviceId and hostName, and the type
                    // is stored as its integer value.
                    this.ctx.ExecuteNonQuery("INSERT INTO Device (id, deviceId, hostName, type) VALUES (@id, @deviceId, @deviceId, @deviceType)",
                        new Dictionary<string, object> {{"@id", deviceRowId}, {"@deviceId", deviceId}, {"@deviceType", (int) deviceType}});
                    // Caching the inserted row means later captures with the same deviceId reuse
                    // it instead of inserting the same id again.
                    deviceIds.Add(new {id = deviceRowId, deviceId, deviceType});
                }

                // Runs for every capture, so after the loop each ImageCapture row has a deviceFk,
                // as CleanupSchema's NOT NULL change requires.
                this.ctx.ExecuteNonQuery("UPDATE ImageCapture SET deviceFk = @deviceId WHERE id = @imageCaptureId",
                    new Dictionary<string, object> {{"@deviceId", deviceRowId}, {"@imageCaptureId", imageCaptureId}});
            }

            // The four protocol steps run here, before CleanupSchema removes the columns and
            // tables they read. MigrateProtocolContents comes last among them and drops
            // Protocol.FolderName itself.
            this.MigrateProtocolReportData();
            this.MigrateProtocolBasedSeries();
            this.MigrateProtocolWorkflowData();
            this.MigrateProtocolContents();

            //Add new fields and lookup values for trackable fields
            if ((this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeType WHERE ID = '9c81a7ee-1078-4840-901c-5457537ff1f1' AND isDeleted = 0") == 1) &&
                (this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeLookup WHERE AttributeTypeFk = '9c81a7ee-1078-4840-901c-5457537ff1f1' AND isDeleted = 0") == 3) &&
                (this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeLookup WHERE ID IN ('A41F50F6-1D01-421C-93AC-FD9789084773', '63702087-6F88-4B5B-B7E3-70431115CD82', '64E34607-D928-4575-8BA9-230B70FF375F') AND isDeleted = 0") == 3) &&
                (this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeSet WHERE ID = 'AE7BD7FA-C09D-4893-BE91-2AC8A411373D' AND isDeleted = 0") == 1))
            {
                // Reached only when the seeded attribute type, exactly three undeleted lookups for
                // it with the expected ids, and its attribute set are all present, so a list that
                // differs is left alone. The new option takes orderIndex 0, and the three existing
                // options shift to 1, 2 and 3.
                this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('09B4A2B7-C8F2-491B-B35F-546ADEABB389', '9c81a7ee-1078-4840-901c-5457537ff1f1', N'Underweight (<18.5)', 0)");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeLookup SET orderIndex = 1 WHERE Id='A41F50F6-1D01-421C-93AC-FD9789084773'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeLookup SET orderIndex = 2 WHERE Id='63702087-6F88-4B5B-B7E3-70431115CD82'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeLookup SET orderIndex = 3 WHERE Id='64E34607-D928-4575-8BA9-230B70FF375F'");
            }
            // Requires all five tissue attribute types to exist undeleted (the count must be
            // exactly 5), along with their attribute set.
            if ((this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeType WHERE ID IN ('2B366922-D75D-4854-A424-E6A599C63B28', '73BF438F-FF79-4F77-AC2F-CB61991080B5', '903BD4EB-8542-47D1-A894-57B2025E1F0D', 'B09E5645-C73E-49CE-9183-C8F92AD8934A', 'E3698B45-1B4C-46E7-A80E-1C820E88298E') AND isDeleted = 0") == 5) &&
                (this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeSet WHERE ID = 'B9B15ADD-AAB6-4FB4-B111-4354BA32018B' AND isDeleted = 0") == 1))
            {
                // The variable names set here are the identifiers the validation expression below
                // refers to, so names and expression must stay in step.
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeType SET variableName = 'epithelializing_percentage' WHERE id = '2b366922-d75d-4854-a424-e6a599c63b28'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeType SET variableName = 'granulating_percentage' WHERE id = '73bf438f-ff79-4f77-ac2f-cb61991080b5'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeType SET variableName = 'sloughy_percentage' WHERE id = '903bd4eb-8542-47d1-a894-57b2025e1f0d'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeType SET variableName = 'necrotic_percentage' WHERE id = 'b09e5645-c73e-49ce-9183-c8f92ad8934a'");
                this.ctx.ExecuteNonQuery(@"UPDATE AttributeType SET variableName = 'hypergranulating_percentage' WHERE id = 'e3698b45-1b4c-46e7-a80e-1c820e88298e'");

                // The expression passes when all five values are empty or when they add up to 100.
                // For example, 40 + 30 + 20 + 10 + 0 = 100 passes, while 40 + 30 + 20 + 5 + 0 = 95
                // fails. The epithelializing type is the display type, and evaluationOrder 0 puts
                // this rule first.
                this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
            '20CF60DF-AFAD-449D-BB79-5A6C853E15CB',
            'B9B15ADD-AAB6-4FB4-B111-4354BA32018B',
            '(HasNoValue(epithelializing_percentage) && HasNoValue(granulating_percentage) && HasNoValue(sloughy_percentage) && HasNoValue(necrotic_percentage) && HasNoValue(hypergranulating_percentage)) || (epithelializing_percentage + granulating_percentage + sloughy_percentage + necrotic_percentage + hypergranulating_percentage == 100)',
            'Tissue Type percentages must add up to 100%', '2B366922-D75D-4854-A424-E6A599C63B28',
            0)");
            }

            // Fills CalibrationCheck.staffFk, deviceFk and cameraFk from the old columns that
            // CleanupSchema drops. It throws when a calibration's staff user is missing and no
            // admin login exists.
            this.TidyUpCalibrationData();

            // The smoking history fields, their lookups and two cross-field validations are
            // created only when a new database is being built.
            if (this.ctx.IsCreatingNewDatabase)
            {
                // Have to do this first since there is likely to already be an attribute type with the same id with different content!
                ctx.ExecuteNonQuery(@"DELETE FROM AttributeLookup WHERE AttributeTypeFK IN ('A5365228-B1D9-45A8-A8C0-90998E1742F3', '3C54F60C-1B42-459C-A1E7-6A4B07A222DD', '601B7EE4-FC66-475C-80D8-87A706267D87')");
                // Lookups are deleted before their attribute types, so no lookup row is left
                // pointing at a removed type.
                ctx.ExecuteNonQuery(@"DELETE FROM AttributeType WHERE ID in ('A5365228-B1D9-45A8-A8C0-90998E1742F3', '3C54F60C-1B42-459C-A1E7-6A4B07A222DD', '601B7EE4-FC66-475C-80D8-87A706267D87')");

                // Uses a fixed id so the lookups and validations below can refer to it. orderIndex
                // 17 here and 18 for the next type place the two new fields one after the other in
                // set AE7BD7FA.
                ctx.ExecuteNonQuery(@"insert into AttributeType(id, variableName, name, dataType, defaultValue, maxLength, minValue, maxValue, attributeSetFk, orderIndex, step, isPercentage, unitString, numberPerObject, comments, isRequired, isReadonly,	isVisible) VALUES (
            '423E63E3-E1AC-4961-A2E5-19A6668D060A',
            'smoking_history',
            'Smoking History',
            1000,
            '',
            NULL,
            NULL,
            NULL,
            'AE7BD7FA-C09D-4893-BE91-2AC8A411373D',
            17,
            NULL,
            0,
            '',
            1,
            '',
            0,
            0,
            1)");
                // orderIndex 0 to 2 fixes the display order of the three answers.
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('5850F2E2-79CD-457B-ACAA-202F7898547C','423E63E3-E1AC-4961-A2E5-19A6668D060A', 'Smoker', 0)");
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('95039E71-1B5C-447A-90CF-5133A7C8087A','423E63E3-E1AC-4961-A2E5-19A6668D060A', 'Past smoker', 1)");
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('BC2E2FD6-DC9B-416F-8C2D-F0815853DB82','423E63E3-E1AC-4961-A2E5-19A6668D060A', 'Never smoked', 2)");
                ctx.ExecuteNonQuery(@"insert into AttributeType(id, variableName, name, dataType, defaultValue, maxLength, minValue, maxValue, attributeSetFk, orderIndex, step, isPercentage, unitString, numberPerObject, comments, isRequired, isReadonly,	isVisible) VALUES (
            '36AA14BF-DF91-4CA3-BCBE-1E3C18EEDD5C',
            'current_cigarette_consumption',
            'Current cigarette consumption',
            1000,
            '',
            NULL,
            NULL,
            NULL,
            'AE7BD7FA-C09D-4893-BE91-2AC8A411373D',
            18,
            NULL,
            0,
            '',
            1,
            '',
            0,
            0,
            1)");
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('F5521F96-66CF-41C0-9F8E-CF737B0F848E','36AA14BF-DF91-4CA3-BCBE-1E3C18EEDD5C', '1-10 per day', 0)");
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('ADECF534-8217-45E2-A57B-0CC5730EFAAC','36AA14BF-DF91-4CA3-BCBE-1E3C18EEDD5C', '11-20 per day', 1)");
                ctx.ExecuteNonQuery(@"insert into AttributeLookup(id,attributeTypeFk,text,orderIndex) values ('7F450374-B123-4BA3-B943-EB56898998D2','36AA14BF-DF91-4CA3-BCBE-1E3C18EEDD5C', '21 or more per day', 2)");
                // Doubled quotes inside the SQL literal store single quotes, so the saved
                // expression reads smoking_history == 'Past smoker'. The rule rejects a
                // consumption answer when the history is a past or never-smoked choice, and
                // evaluationOrder 0 runs it first.
                ctx.ExecuteNonQuery(@"insert into AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
	          'B0213A50-A477-4B85-BCD4-324C30324FE3',
	          'AE7BD7FA-C09D-4893-BE91-2AC8A411373D',
	          '!((smoking_history == ''Never Smoked'' ||  smoking_history == ''Past smoker'') && HasValue(current_cigarette_consumption))',
	          'A non smoker must leave this question unanswered',
	          '36AA14BF-DF91-4CA3-BCBE-1E3C18EEDD5C',
	          0)");
                // Covers the other side of the previous rule: consumption may only be given when
                // the history is Smoker. History Smoker with 11-20 per day passes; an empty
                // history with 11-20 per day fails. Order 1 evaluates it second.
                ctx.ExecuteNonQuery(@"insert into AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
	          'D0C29E34-863B-483E-B156-2C51644396CA',
	          'AE7BD7FA-C09D-4893-BE91-2AC8A411373D',
	          'HasNoValue(current_cigarette_consumption) || smoking_history == ''Smoker''',
	          'To record a current cigarette consumption select Smoker',
	          '423E63E3-E1AC-4961-A2E5-19A6668D060A',
	          1)");
            }

            // Uses the baselineSeriesFk column added in AddNewFeaturesToSchema and touches only
            // wounds that have no baseline yet.
            this.CalculateDefaultWoundBaseline();
            this.AddWoundEtiologyAndPatientAdmissionNoteFields();
            // Copies units to patients while PatientOrganisation still exists; CleanupSchema drops
            // that table afterwards.
            this.MigratePatientData();
        }

        /// <summary>
        /// Add new fields to the schema for Wound Etiology and Patient Admission/Discharge Notes
        /// </summary>
        private void AddWoundEtiologyAndPatientAdmissionNoteFields()
        {
            if (this.ctx.IsCreatingNewDatabase)
            {
                // If duplicate rows with the same ids exist in a database that is being upgraded from an old version, the inserts 
                // in this block will fail. To avoid that we try to delete these records before adding them.
                this.ctx.ExecuteNonQuery(@"DELETE FROM AttributeLookup WHERE attributeTypeFk IN (SELECT id FROM AttributeType WHERE AttributeSetFk='3580CEAF-7BB5-4C62-9CBF-F15F1D2D829C')");
                // Order matters: lookups first, then types, then the set, so each delete removes
                // children before the row they reference.
                this.ctx.ExecuteNonQuery(@"DELETE FROM AttributeType WHERE attributeSetFk='3580CEAF-7BB5-4C62-9CBF-F15F1D2D829C'");
                this.ctx.ExecuteNonQuery(@"DELETE FROM AttributeSet WHERE id='3580CEAF-7BB5-4C62-9CBF-F15F1D2D829C'");
            }

            // Etiology is added to the tissue attribute set B9B15ADD at orderIndex 0, with
            // persistValueRule 'true' and no variableName. These inserts run for upgrades as well
            // as new databases, so they rely on these fixed ids not already existing.
            this.ctx.ExecuteNonQuery(
                @"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, persistValueRule, isPercentage) values(
        '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A',
        'Etiology',
        1000,
        'B9B15ADD-AAB6-4FB4-B111-4354BA32018B',
        0,
        0,
        0,
        1,
        'true',
        0)");

            // The 32 options take orderIndex 0 to 31 in list order. The tab characters between the
            // VALUES items are SQL whitespace and do not reach the stored values.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('D6215CAD-F12F-4EB4-98E7-4566614AFBB2', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Stage 1',		0)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('531313E0-D1DD-4D38-81F0-869F20DD2A25', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Stage 2',		1)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('974553CA-4E69-41B0-8633-BF1D838D44DF', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Stage 3',		2)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('DA3476FA-EDC9-4E66-99EC-2333DDDFEF76', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Stage 4',		3)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('13C201AB-4D1C-4A44-9EDD-CB31CD9552E1', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Unstageable (dressing/device)',		4)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('C167C351-0EDC-4F0A-8F34-A5779F3E8CCA', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pressure Ulcer: Unstageable (eschar/slough)',		5)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('DE069BBB-4F17-4113-87F1-9CF0A40498AE', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Venous Ulcer',		6)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('91C8F56E-F4C5-4B53-A370-25F70FB3F294', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Arterial insufficiency',		7)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('640335B5-5940-44AC-890A-7AB9B4E21C10', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Mixed Venous/Arterial',		8)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('B35DFCAE-1106-4E36-BC96-8AD03EBC5C06', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Diabetic',		9)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('C36AE739-521C-49A9-A47C-5D8E550F65F9', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Neuropathic: Non-diabetic',		10)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('FE08519B-2233-4441-8527-6E97AB560E8A', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Surgical: Closed',		11)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('E519556A-B838-47E3-B0D8-3CC1F9D9B5B6', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Surgical: Full thickness',		12)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('1B29F71C-1746-498B-B617-5649061DA84C', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Surgical: Partial thickness',		13)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('60F743DF-D187-41D6-BC69-E1755D1D3834', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Surgical: Dehiscence',		14)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('7D41BF0B-5080-4DFC-83FA-C4CBC533502E', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Drainage Device',	15)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('335C5D7F-C50D-4149-AB1E-246B8FC5151A', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Trauma: Full thickness',		16)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('27722B99-CCEB-4EBD-985E-CB7F0EE463BE', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Trauma: Partial thickness',		17)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('A3E3E2DD-2B9C-4079-85FF-EB6428B85298', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Trauma: Superficial',		18)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('C0193767-ADEE-417A-AD57-CA3484FB6EED', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Skin tear: Category 1',		19)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('D03F944A-F8B9-462C-862D-ED9C1D3AE4FB', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Skin tear: Category 2a',		20)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('BFC4DD47-3467-4953-8CBF-9C44372D207B', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Skin tear: Category 2b',		21)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('C1EEB706-2FEC-4644-ACEF-FEADAC6FAB9E', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Skin tear: Category 3',	 22)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('945585D2-83AA-4C8A-AF48-673FF5CEC2E3', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Burn: Superficial thickness',		23)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('34516658-B65B-4555-9AC2-1714642143F5', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Burn: Partial thickness',		24)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('7D18A885-A42E-423F-A78B-E9DC07DA42C7', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Burn: Full thickness',		25)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('390D2602-5280-4EC5-9EE5-D5B7A53F9B56', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Cancerous: Fungating lesion',		26)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('3ED8CCA9-E0E1-4689-A263-CB4F63693DF4', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Cancerous: Ulcerating lesion',		27)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('7D3387A5-C69C-42F8-A598-863B51EB890A', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Cancerous: Other',		28)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('8BCCACA8-F8DB-481C-9BD4-6B4019F1F695', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Skin graft',		29)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('999392D3-3A75-444E-80F3-414B7F6AF3DC', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Donor site',		30)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, orderIndex) VALUES ('E4E584A5-D411-43FC-B7AF-DBC67B7B271B', '4ADE11DB-05B9-45C6-9CE1-8A06642DF35A', 'Pilonidal wound',	31)");

            // orderIndex -1 is lower than any non-negative index among sets under parent E5718E53.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSET (id, name, orderIndex, attributeSetsFk) VALUES (
          '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
          'Admission and Discharge',
          -1,
          'E5718E53-B4BE-4246-BF06-2200A23F1318')");

            // The variable names admission_status, admission_status_date and
            // expected_discharge_date are the ones the four validations below use; renaming one
            // means changing those expressions too.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, variableName, persistValueRule, isPercentage) VALUES ('7EB8E976-E0E0-421B-AB46-3183B5D2D93F', 'Status', 1000,	'83993A3D-B4FB-4A0D-93C7-19B835C8C3CC', 0, 0, 0, 1, 'admission_status', 'true', 0)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, variableName, persistValueRule, isPercentage) VALUES ('B078D4B1-59CA-4662-A4DF-724307AD9583', 'Date', 58, '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC', 1, 0, 0, 1, 'admission_status_date', 'true', 0)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, variableName, persistValueRule, isPercentage) VALUES ('76D4C6D5-AECD-4B72-955A-C39D68406BCE', 'Expected Discharge Date', 58, '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC', 2,	0, 0, 1, 'expected_discharge_date', 'true', 0)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeType (id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, variableName, persistValueRule, isPercentage) VALUES ('9E68A069-26C0-4FB3-831D-E46709B8A0D7', 'Palliative Care', 104, '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',	3, 0, 0, 1, 'palliative_care', 'true', 0)");

            // Three of the four statuses share protocolValue 'discharged', so Discharged, Lost to
            // follow-up and Deceased carry the same value while Admitted alone has 'admitted'.
            // CleanupSchema later copies protocolValue into the new value column.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, protocolValue, orderIndex) VALUES ('F60409D7-DCE1-4627-ACF3-2B008D0220FD', '7EB8E976-E0E0-421B-AB46-3183B5D2D93F', 'Admitted',	'admitted', 0)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, protocolValue, orderIndex) VALUES ('14FEAF3C-9FC5-4919-8CD9-FC7A596B035A', '7EB8E976-E0E0-421B-AB46-3183B5D2D93F', 'Discharged',	'discharged', 1)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, protocolValue, orderIndex) VALUES ('E2A496C9-3C01-4431-8599-102CDD302F50', '7EB8E976-E0E0-421B-AB46-3183B5D2D93F', 'Lost to follow-up',	'discharged', 2)");
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeLookup (id, attributeTypeFk, text, protocolValue, orderIndex) VALUES ('3346A3D3-8C3C-44EF-9741-49B81CBA8BF9', '7EB8E976-E0E0-421B-AB46-3183B5D2D93F', 'Deceased',	'discharged', 3)");

            // Together with the next rule, this requires status and status date to be recorded
            // both or neither; a date without a status fails here.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
        '2C02956C-5D03-4D18-8867-346D131D2ECD',
        '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
        '!(HasValue(admission_status_date) && HasNoValue(admission_status))',
        'If an admission status change date is recorded you must specify an admission status',
        '7EB8E976-E0E0-421B-AB46-3183B5D2D93F',
        0)");

            // The reverse case: a status without a date fails, and the error is reported against
            // the date type.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
        '681C0853-E4BB-4E87-B30D-F350C5AAF4E9',
        '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
        '!(HasNoValue(admission_status_date) && HasValue(admission_status))',
        'If an admission status is recorded the date the status change occurred on must also be recorded',
        'B078D4B1-59CA-4662-A4DF-724307AD9583',
        1)");

            // Any status other than 'admitted', including an empty one, makes a recorded expected
            // discharge date fail. The doubled quotes store the literal 'admitted'.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
        '7BB9334E-D879-47FE-8A7F-53AB2F722682',
        '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
        '!(HasValue(expected_discharge_date) && (admission_status != ''admitted''))',
        'If an expected discharge date is recorded the patient must currently be admitted',
        '7EB8E976-E0E0-421B-AB46-3183B5D2D93F',
        2)");

            // An expected discharge date two days before the status date fails, while the same day
            // passes. The ids here are lower case, which SQL Server treats the same as upper case
            // when converting to uniqueidentifier.
            this.ctx.ExecuteNonQuery(@"INSERT INTO AttributeSetValidation (id, attributeSetFk, validationExpression, validationErrorMessage, displayAttributeTypeFk, evaluationOrder) VALUES (
        '3e1fddf5-4865-415b-9ae5-74e10a67e267',
        '83993a3d-b4fb-4a0d-93c7-19b835c8c3cc',
        '!(HasValue(expected_discharge_date) && (expected_discharge_date < admission_status_date))',
        'The expected discharge date must be on or after the admission date',
        '76d4c6d5-aecd-4b72-955a-c39d68406bce',
        3)");
        }

        /// <summary>
        /// Sort out CalibrationCheck FK values.
        /// </summary>
        private void TidyUpCalibrationData()
        {
            // 1. Tie Entity up with logged in user.
            // 2. Map device id to new fk id.
            // 3. Map camera id to camera table.

            Guid? defaultAdministratorId = this.ctx.ExecuteScalar<Guid?>("select top (1) staffFk from StaffUser where login = 'admin2' or login = 'admin' order by login desc");

            // The default administrator read above is the staff of login 'admin2' if present,
            // otherwise 'admin', because descending order puts 'admin2' first. Each calibration
            // row then gets the staff linked to its old staff user.
            foreach (object[] calibrationData in this.ctx.ExecuteQuery(@"select Id, staffUserFk from calibrationcheck"))
            {
                Guid calibrationCheckId = (Guid) calibrationData[0];
                Guid staffUserId = (Guid) calibrationData[1];

                // staffGroupId receives the StaffUser's staffFk, or null when no StaffUser has
                // that id.
                Guid? staffGroupId = this.ctx.ExecuteScalar<Guid?>("select staffFk from staffuser where id = @id", new Dictionary<string, object> {{"@id", staffUserId}});
                if (staffGroupId == null)
                {
                    staffGroupId = defaultAdministratorId;
                    // The exception stops the upgrade only for a row whose staff user is missing
                    // when no admin login exists either; rows with a valid user never use the
                    // default.
                    if (defaultAdministratorId == null)
                    {
                        throw new ApplicationException("Cannot find a default staff record(admin, admin2) to assign to the calibration data");
                    }
                }

                // Every calibration row is written, so staffFk has no nulls afterwards, as
                // CleanupSchema's NOT NULL change on it requires.
                this.ctx.ExecuteNonQuery("UPDATE CalibrationCheck SET staffFk = @staffId WHERE id = @calibrationCheckId",
                    new Dictionary<string, object> {{"@staffId", staffGroupId.Value}, {"@calibrationCheckId", calibrationCheckId}});
            }

            // One set-based statement copies each old deviceId value unchanged into deviceFk. The
            // foreign key added in CleanupSchema then requires every copied value to be an id in
            // Device.
            this.ctx.ExecuteNonQuery("update calibrationCheck set deviceFk = deviceId");

#pragma warning disable 168
            // Device id's with not rows in device or camera table are not tidy-able.
            foreach (object[] invalidCalibrations in this.ctx.ExecuteQuery("select id from calibrationCheck where deviceFk not in (select id from device)"))
#pragma warning restore 168
            {
            }

            // Cameras are cached by serial number, so each missing serial is inserted once however
            // many calibration rows share it.
            var cameraSerialNumbers = this.ctx.ExecuteQuery("SELECT c.id, c.serialNumber FROM Camera AS c")
                .Select(c => new {id = (Guid) c[0], serialnumber = (string) c[1]}).ToList();

            // Only rows whose cameraFk is still null are processed.
            foreach (object[] calibrationData in this.ctx.ExecuteQuery("select Id, cameraSerialNumber from calibrationcheck where cameraFk is null"))
            {
                Guid calibrationCheckId = (Guid) calibrationData[0];
                string calibrationSerialNumber = (string) calibrationData[1];

                // Serial numbers must match exactly, including case, since this is C# string
                // equality; default(Guid) signals that nothing matched.
                Guid cameraRowId = cameraSerialNumbers.Where(c => c.serialnumber == calibrationSerialNumber).Select(c => c.id).FirstOrDefault();
                if (cameraRowId == default(Guid))
                {
                    // The camera id is generated from the serial number alone.
                    cameraRowId = HelperMethods.GeneratePseudoGuid(calibrationSerialNumber);
                    // The single @unknown parameter fills both partNumber and revisionNumber.
                    this.ctx.ExecuteNonQuery("INSERT INTO Camera (id, partNumber, revisionNumber, serialNumber) VALUES (@id, @unknown, @unknown, @serialNumber)",
                        new Dictionary<string, object>
                        {
                            {"@id", cameraRowId},
                            {"@unknown", -1}, // -1 denotes unknown.
                            {"@serialNumber", calibrationSerialNumber}
                        });
                    // Added to the cache so a later row with the same serial finds this camera
                    // instead of inserting it again.
                    cameraSerialNumbers.Add(new {id = cameraRowId, serialnumber = calibrationSerialNumber});
                }

                this.ctx.ExecuteNonQuery("UPDATE CalibrationCheck SET cameraFk = @cameraId WHERE id = @calibrationCheckId",
                    new Dictionary<string, object> {{"@cameraId", cameraRowId}, {"@calibrationCheckId", calibrationCheckId}});
            }
        }

        /// <summary>
        /// Replaces one shared protocol report type with one report type per undeleted protocol,
        /// reusing each protocol's id and name, and copies the shared type's staff group
        /// permissions to every new type. The old type and the permissions still on it are
        /// soft-deleted whether or not any report used it.
        /// </summary>
        private void MigrateProtocolReportData()
        {
            Guid oldReportTypeId = new Guid("3AE406C0-ED5D-4FA4-8535-604B9C2C79D0"); // the old shared protocol report type, we need to delete this.

            var oldProtocolReports = this.ctx.ExecuteScalar<int>("SELECT COUNT(*) FROM Report WHERE reportTypeFk = @oldReportType", new Dictionary<string, object> {{"@oldReportType", oldReportTypeId}});

            // The protocol list is read once and used for the type inserts, the first-protocol
            // choice and the permission copies, so all three see the same rows in the same order.
            var allProtocols = this.ctx.ExecuteQuery("SELECT id, name FROM Protocol WHERE isDeleted = 0");

            // When no report uses the old type, no types or permissions are created; only the two
            // soft-deletes at the end run.
            if (oldProtocolReports > 0)
            {
                foreach (var protocol in allProtocols)
                {
                    // Each new report type's id equals its protocol's id, which is why a protocol
                    // id can be stored in Report.reportTypeFk below.
                    this.ctx.ExecuteNonQuery("INSERT INTO ReportType (id, name) VALUES (@id, @name)", new Dictionary<string, object> {{"@id", protocol[0]}, {"@name", protocol[1]}});
                }

                // 1. Move all report rows associated with this report type to be associated with the first protocol.
                Guid firstProtocolId = (Guid) allProtocols[0][0];
                // Every old report moves to the first protocol the query returned; with no ORDER
                // BY, which row that is depends on the database. Indexing allProtocols[0] needs at
                // least one undeleted protocol.
                ctx.ExecuteNonQuery("UPDATE Report SET reportTypeFk = @newReportType WHERE reportTypeFk = @oldReportType", new Dictionary<string, object> {{"@oldReportType", oldReportTypeId}, {"@newReportType", firstProtocolId}});

                // 2. Duplicate report type permissions for each report type to all protocols.
                var staffGroupPermissions = this.ctx.ExecuteQuery("SELECT id, staffGroupFk, rights, isDeleted FROM StaffGroupReportPermission WHERE reportTypeFk = @oldReportType"
                    , new Dictionary<string, object> {{"oldReportType", oldReportTypeId}});
                // For P permissions and N protocols this inserts P × N rows; 3 permissions and 4
                // protocols, for example, give 12, each copying rights and isDeleted from its
                // source.
                foreach (object[] permission in staffGroupPermissions)
                {
                    // Create a new one for each protocol
                    foreach (object[] protocol in allProtocols)
                    {
                        // The new id is generated from the old permission id and the protocol id,
                        // so each pair gets a different id. The ?. operator only guards a null
                        // permission id.
                        this.ctx.ExecuteNonQuery("INSERT INTO StaffGroupReportPermission (id, reportTypeFk, staffGroupFk, rights, isDeleted) VALUES (@id, @protocolId, @staffGroup, @rights, @isDeleted)",
                            new Dictionary<string, object>
                            {
                                {"@id", HelperMethods.GeneratePseudoGuid(permission[0]?.ToString() + "-" + protocol[0])}, // regenerate so that its a new permission.
                                {"@protocolId", protocol[0]},
                                {"@staffGroup", permission[1]},
                                {"@rights", permission[2]},
                                {"@isDeleted", permission[3]},
                            });
                    }
                }
            }

            // 3. Force the original report type record to be deleted.
            this.ctx.ExecuteNonQuery("UPDATE ReportType SET isDeleted = 1 WHERE id=@oldReportType", new Dictionary<string, object> {{"@oldReportType", oldReportTypeId}});
            // Only rows still on the old type are marked; the copies point at protocol ids and are
            // left as inserted.
            this.ctx.ExecuteNonQuery("UPDATE StaffGroupReportPermission SET isDeleted = 1 WHERE reportTypeFk = @oldReportType", new Dictionary<string, object> {{"@oldReportType", oldReportTypeId}});
        }

        /// <summary>
        /// Sets Series.protocolFk for protocol series from the protocol behind their wound
        /// attributes. It then rewrites lookup-based attribute values in three tables from the
        /// stored protocolValue to the lookup's display text.
        /// </summary>
        private void MigrateProtocolBasedSeries()
        {
            // Get all of the protocol based series
            var protocolSeries = from s in this.ctx.ExecuteQuery("SELECT s.id, sw.woundFk FROM Series s INNER JOIN SeriesWound sw ON sw.seriesFk = s.id WHERE s.isProtocol = 1 AND sw.isDeleted = 0")
                group s by s[0]
                into g
                select new {seriesId = (Guid) g.Key, woundId = (Guid) g.First()[1]};

            // The grouping above keeps one wound per series, the first row returned for it, so a
            // series linked to several wounds is resolved through that one wound only.
            foreach (var series in protocolSeries)
            {
                // Determine the protocol
                string queryProtocol = @"SELECT pv.protocolFk FROM WoundAttribute wa
                       INNER JOIN SeriesWound sw ON wa.seriesWoundFk = sw.id
                       INNER JOIN Series s ON sw.seriesFk = s.id
                       INNER JOIN AttributeType at ON wa.attributeTypeFk = at.id
                       INNER JOIN ProtocolItem pi ON at.id = pi.attributeTypeFk
                       INNER JOIN ProtocolVersion pv ON pi.protocolVersionFk = pv.id
                       WHERE wa.isDeleted = 0 AND sw.isDeleted = 0 AND s.isDeleted = 0 AND at.isDeleted = 0 
                         AND pi.isDeleted = 0 and pv.IsDeleted = 0
                         AND sw.seriesFk = @seriesId AND sw.woundFk = @woundId";
                // The protocol is found through the chain attribute value, attribute type,
                // protocol item, protocol version. Several rows can match, and whichever value the
                // scalar read returns is stored.
                Guid protocolId = this.ctx.ExecuteScalar<Guid>(queryProtocol, new Dictionary<string, object> {{"@seriesId", series.seriesId}, {"@woundId", series.woundId}});
                this.ctx.ExecuteNonQuery("UPDATE Series SET protocolFk = @protocolId WHERE id = @seriesId", new Dictionary<string, object> {{"@seriesId", series.seriesId}, {"@protocolId", protocolId}});
            }

            // Fix the protocol based attribute values
            foreach (string table in new[] {"WoundAttribute", "StudyAttribute", "PatientAttribute"})
            {
                // Table names come only from the fixed three-element array, so string.Format
                // inserts one of those names. Substring from position 1 for datalength returns
                // each side's whole text, so the match compares all of value with all of
                // protocolValue.
                string queryAttribute =
                    string.Format(@"select a.id, l.protocolValue, l.text
            from {0}  as a
            inner join AttributeType at on at.id = a.attributeTypeFk
            inner join AttributeLookup l on l.attributeTypeFk = at.id
            where a.isDeleted = 0 and at.isDeleted = 0 and l.isdeleted=0 and substring(a.value,1, datalength(a.value)) = substring(l.protocolValue,1, datalength(l.protocolValue))", table);
                string updateSql = string.Format("UPDATE {0} SET value = @newValue WHERE id = @attributeId", table);
                foreach (var row in this.ctx.ExecuteQuery(queryAttribute))
                {
                    Guid attributeId = (Guid) row[0];
                    // The replacement is column 2, the lookup's display text: a value equal to a
                    // lookup's protocolValue becomes that lookup's text.
                    string newValue = (string) row[2];
                    // If two lookups of the same type share a protocolValue, the row is updated
                    // once per match and ends with the text of the last one returned.
                    this.ctx.ExecuteQuery(updateSql, new Dictionary<string, object> {{"@attributeId", attributeId}, {"@newValue", newValue}});
                }
            }
        }

        /// <summary>
        /// Sort out the contents archives and database rows.
        /// </summary>
        private void MigrateProtocolContents()
        {
            // FolderName is read here while the column still exists; this method drops it at the
            // end.
            var allProtocols = this.ctx.ExecuteQuery("SELECT id, folderName FROM protocol WHERE isDeleted = 0").Select(p => new ProtocolInformation {ProtocolId = (Guid) p[0], FolderName = (string) p[1]}).ToList();

            // With no undeleted protocol, no folders or archives are touched, but the column drop
            // below still runs.
            if (allProtocols.Count > 0)
            {
                foreach (var protocol in allProtocols)
                {
                    string currentProtocolFolder = Path.Combine(this.protocolRootDirectory, protocol.FolderName);
                    // The target name is the protocol id in lower-case D format, with 8-4-4-4-12
                    // hexadecimal digits separated by hyphens.
                    string expectedFolderPath = Path.Combine(this.protocolRootDirectory, protocol.ProtocolId.ToString("D").ToLower());

                    // A protocol with no folder on disk is skipped. Directory.Move throws if the
                    // target folder already exists.
                    if (Directory.Exists(currentProtocolFolder))
                    {
                        Directory.Move(currentProtocolFolder, expectedFolderPath);
                    }
                }

                // Now fix all archives to make sure they are a single root folder containing the protocol filename.
                var archives = Directory.GetFiles(this.protocolRootDirectory, "*.zip");
                // Each zip file in the root is passed on, and RepackageProtocolArchive deletes it
                // afterwards whether or not it matched a protocol.
                foreach (string archive in archives)
                {
                    this.RepackageProtocolArchive(archive, allProtocols);
                }
            }

            // Placed after the renames and repackaging, which use the old folder names held in the
            // in-memory list.
            this.ctx.ExecuteNonQuery("ALTER TABLE Protocol DROP COLUMN FolderName");
        }

        /// <summary>
        /// Rewrites a protocol zip whose entries all sit under a root folder into a new archive
        /// named after the matching protocol id, with that folder level removed. The original file
        /// is deleted at the end whether or not a new archive was written.
        /// </summary>
        private void RepackageProtocolArchive(string originalArchiveFilename, List<ProtocolInformation> allProtocols)
        {
            // 1. Open the archive and look at the filenames
            using (Galtetec.Compression.SdrZip.ZipFile originalArchive = new Galtetec.Compression.SdrZip.ZipFile(originalArchiveFilename))
            {
                // An entry name without '/' is a file at the archive root, and any such entry
                // means the archive is not repackaged.
                bool allEntriesInFolder = originalArchive.EntryFileNames.All(x => x.Contains("/"));

                // Check all files are in a folder
                if (allEntriesInFolder)
                {
                    // Grab the folder name
                    string firstFile = originalArchive.EntryFileNames[0];
                    // pos is the length of the root folder name, taken from the first entry only;
                    // stripping below relies on every entry's root folder having that same length.
                    int pos = firstFile.IndexOf("/");
                    // Lower-cased so the protocol match ignores case; 'Wound/form.xml', for
                    // example, gives pos 5 and folder 'wound'.
                    string folderNameInArchive = firstFile.Substring(0, pos).ToLower();

                    // 2. Look for the protocol that matches the folder name
                    Guid foundProtocolId = allProtocols.Where(x => x.FolderName.ToLower() == folderNameInArchive).Select(x => x.ProtocolId).SingleOrDefault();

                    // 3. We found it - so repackage it
                    if (foundProtocolId != Guid.Empty)
                    {
                        // SingleOrDefault above yields Guid.Empty when no protocol's old folder
                        // name matches, and throws if two protocols match. The new file is the
                        // lower-case protocol id plus .zip, in the same root folder.
                        string newArchiveFileName = Path.Combine(this.protocolRootDirectory, foundProtocolId.ToString("D").ToLower() + ".zip");

                        // The output is written with the Zip library while the input is read with
                        // SdrZip. Both archives stay open together, and Save writes the new file
                        // before the original is closed.
                        using (var newArchive = new Galtetec.Compression.Zip.ZipFile(newArchiveFileName))
                        {
                            foreach (Galtetec.Compression.SdrZip.ZipEntry entry in originalArchive.Entries)
                            {
                                //Need to get the file name minus the folder and the folder name becomes a directory entry
                                string fileName = Path.GetFileName(entry.FileName);
                                // On Windows, Path.GetDirectoryName returns backslash separators,
                                // so 'Wound/forms/a.xml' gives 'Wound\forms'; that is why a
                                // leading backslash is stripped below.
                                string directoryName = Path.GetDirectoryName(entry.FileName);

                                // Names ending in '/' are folder entries with an empty file name
                                // and are skipped. Folders are recreated from the directory part
                                // of the files inside them.
                                if (fileName != string.Empty)
                                {
                                    // Cutting at pos removes the root folder: 'Wound\forms'
                                    // becomes '\forms' and then 'forms', while a file directly
                                    // under the root gives 'Wound', which becomes empty and places
                                    // the file at the new archive's root.
                                    directoryName = directoryName.Substring(pos); // Remove the root folder name
                                    if (directoryName.StartsWith("\\"))
                                    {
                                        directoryName = directoryName.Substring(1); // remove the leading slash
                                    }

                                    // Each entry is extracted fully into memory, and the stream is
                                    // rewound so AddFileStream reads it from the start.
                                    MemoryStream s = new MemoryStream();
                                    entry.Extract(s);
                                    s.Seek(0, SeekOrigin.Begin);
                                    newArchive.AddFileStream(fileName, directoryName, s);
                                }
                            }

                            newArchive.Save();
                        }
                    }
                }
            }

            // Runs after both using blocks have closed the archives, so the file is no longer open
            // when deleted. It is removed even when no protocol matched and nothing was written.
            File.Delete(originalArchiveFilename);
        }

        /// <summary>
        /// Pairs a protocol id with its pre-upgrade folder name, so archive matching still works
        /// after the FolderName column has been dropped.
        /// </summary>
        private class ProtocolInformation
        {
            public Guid ProtocolId { get; set; }
            public string FolderName { get; set; }
        }

        /// <summary>
        /// Work out which series to use for each wound baseline and store on the Wound.
        /// </summary>
        private void CalculateDefaultWoundBaseline()
        {
            // list of wound ids with no baseline assigned
            List<object> woundIds = this.ctx.ExecuteQuery("select id from wound where isdeleted = 0 and baselineSeriesFk is null").Select(r => r[0]).ToList();
            // Each undeleted wound without a baseline is handled with its own query.
            foreach (var woundId in woundIds)
            {
                var sqlParamDict = new Dictionary<string, object> {{"woundId", woundId}};

                // grab the earliest photo taken of the wound
                // we used to select the earliest series of camera images from a fixed sevrer time, but actually we want the earliest time for a series that has any lesions associated with the wound
                var foundBaseline = this.ctx.ExecuteQuery(@"select distinct s.id, s.date 
                                        from series s 
                                        INNER JOIN ImageCapture ic on s.id = ic.seriesFk
                                        INNER JOIN SurfaceImage si on si.imageCaptureFk = ic.id
                                        INNER JOIN Outline o on o.surfaceImageFk = si.id
                                        WHERE s.isDeleted = 0 and ic.isDeleted = 0 and si.isDeleted = 0 and o.isDeleted = 0
                                        AND o.woundFk = @woundId
                                        order by s.date", sqlParamDict);

                // A series qualifies only if one of its image captures has a surface image with an
                // outline of this wound, all undeleted. The query orders by date, so row 0 is the
                // earliest such series; a wound with no outlines keeps a null baseline.
                if (foundBaseline.Any())
                {
                    var baselineSeriesId = foundBaseline[0][0];

                    var updateSqlArgs = new Dictionary<string, object> {{"woundId", woundId}, {"seriesId", baselineSeriesId}};
                    this.ctx.ExecuteNonQuery("update wound set baselineSeriesFk = @seriesId where id = @woundId", updateSqlArgs);
                }
            }
        }

        /// <summary>
        /// Migrate the unit data on Patients table - requires PatientOrganisation to transfer data.
        /// </summary>
        private void MigratePatientData()
        {
            // Each PatientOrganisation row is applied in turn, so a patient with several rows ends
            // with the unit of the last one returned. A patient with none keeps a null unitFk,
            // which CleanupSchema's NOT NULL change would reject.
            var patients = this.ctx.ExecuteQuery("SELECT patientFk, unitFk FROM PatientOrganisation").Select(p => new {PatientId = (Guid) p[0], UnitId = (Guid) p[1]}).ToList();

            foreach (var patient in patients)
            {
                ctx.ExecuteNonQuery("UPDATE patient SET unitFk = @unitId WHERE id = @patientId", new Dictionary<string, object> {{"@patientId", patient.PatientId}, {"@unitId", patient.UnitId}});
            }
        }

        /// <summary>
        /// Copy FK data from ProtocolVersion to ProtocolItem before removing the ProtocolVersion table.
        /// </summary>
        private void MigrateProtocolWorkflowData()
        {
            // The anonymous type swaps the column order: column 1 is the protocol and column 0 the
            // version.
            var protocols = this.ctx.ExecuteQuery("SELECT id, protocolFk FROM ProtocolVersion").Select(pv => new {ProtocolId = (Guid) pv[1], ProtocolVersion = (Guid) pv[0]}).ToList();

            foreach (var version in protocols)
            {
                // One update per version sets protocolFk on all of that version's items, so every
                // item whose version exists has a protocol before CleanupSchema makes protocolFk
                // NOT NULL.
                ctx.ExecuteQuery("UPDATE ProtocolItem SET protocolFk = @protocolFk WHERE protocolVersionFk = @protocolVersionFk", new Dictionary<string, object> {{"@protocolVersionFk", version.ProtocolVersion}, {"@protocolFk", version.ProtocolId}});
            }

            // Migrate ProtocolItem.resultName to AttributeType.VariableName
            var variables = this.ctx.ExecuteQuery("SELECT attributeTypeFk, resultName FROM ProtocolItem WHERE resultName IS NOT NULL").Select(pi => new {AttributeTypeId = (Guid) pi[0], Name = (string) pi[1]}).ToList();

            // An attribute type used by several items with different result names ends with the
            // last name processed.
            foreach (var variable in variables)
            {
                ctx.ExecuteNonQuery("UPDATE AttributeType SET variableName = @variableName WHERE id = @attributeTypeId", new Dictionary<string, object> {{"@attributeTypeId", variable.AttributeTypeId}, {"@variableName", variable.Name}});
            }

            // Put back in condition on flows where isDefault was set. This is now handled through a FlowDefault constant now.
            // Condition is cleared if only 1 false (default is too) non deleted flow exists.
            ctx.ExecuteNonQuery("UPDATE ProtocolFlow SET condition = '' WHERE isDefault = 1 AND protocolItemFromFk IN (SELECT protocolItemFromFk FROM ProtocolFlow WHERE isDefault=1 AND isDeleted = 0 GROUP BY protocolItemFromFk HAVING COUNT(id) = 1) AND isDeleted = 0");
        }

        /// <summary>
        /// Final cleanup - we are removing deprecated fields and adding lookups. To enforce the lookups we need to clean up orphaned rows.
        /// </summary>
        private void CleanupSchema()
        {
            // ImageCapture 
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture DROP COLUMN deviceId");
            // Altering to NOT NULL fails if any ImageCapture row still has a null deviceFk; the
            // device loop in MigrateExistingData set it on every capture row.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN deviceFk UNIQUEIDENTIFIER NOT NULL");
            // The key requires each deviceFk to exist in Device, which holds for rows the
            // migration matched or inserted.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT [FK_ImageCapture_Device] FOREIGN KEY ([deviceFk]) REFERENCES [Device] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");
            // cameraFk stays nullable and nothing in this class fills it, so existing rows keep
            // null, which the foreign key allows.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT [FK_ImageCapture_Camera] FOREIGN KEY ([cameraFk]) REFERENCES [Camera] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");

            // ProtocolItem
            ctx.ExecuteNonQuery(@"IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[DF__ProtocolItem__isStartItem]') AND type = 'D') alter table ProtocolItem drop CONSTRAINT [DF__ProtocolItem__isStartItem]");
            // Like the statement above, each drop is guarded by a sysobjects lookup for a default
            // constraint (type 'D') with that exact name, so a database without it does not fail.
            ctx.ExecuteNonQuery(@"IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[DF__ProtocolItem__isFinishItem]') AND type = 'D') alter table ProtocolItem drop CONSTRAINT [DF__ProtocolItem__isFinishItem]");
            ctx.ExecuteNonQuery(@"IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[DF_ProtocolItem_isCalculation]') AND type = 'D') alter table ProtocolItem drop CONSTRAINT [DF_ProtocolItem_isCalculation]");

            // AttributeLookup
            ctx.ExecuteNonQuery(@"IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[DF_AttributeLookup_protocolValue]') AND type = 'D') alter table AttributeLookup drop CONSTRAINT [DF_AttributeLookup_protocolValue]");
            // The new value column is filled from protocolValue before that column is dropped, so
            // each lookup keeps its value under the new name; Deceased, for example, keeps
            // 'discharged'.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeLookup ADD value nvarchar(255) NULL CONSTRAINT DF_AttributeLookup_value DEFAULT NULL");
            ctx.ExecuteNonQuery("UPDATE AttributeLookup SET value = protocolValue");
            // The guarded drop of DF_AttributeLookup_protocolValue above removes the named default
            // first, since SQL Server refuses to drop a column still bound to a default
            // constraint.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeLookup DROP COLUMN protocolValue");

            // ProtocolItem - we are done now with these columns
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP COLUMN resultName");
            // Each default is dropped through the context before its column, because a column with
            // a default constraint cannot be dropped.
            ctx.DropDefault("ProtocolItem", "isStartItem");
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP COLUMN isStartItem");
            ctx.DropDefault("ProtocolItem", "isFinishItem");
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP COLUMN isFinishItem");
            ctx.DropDefault("ProtocolItem", "isCalculation");
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP COLUMN isCalculation");

            // Device - all hardware now must be identified by a serialnumber, so this column can go (new upgraded data will be migrated out in the same way it is with ImageCapture)
            ctx.ExecuteNonQuery("ALTER TABLE Device DROP COLUMN hostName");

            //Device.publickey
            ctx.ExecuteNonQuery("ALTER TABLE Device DROP COLUMN publicKey");

            //Series.isProtocol 
            ctx.DropDefault("Series", "isProtocol");
            // isProtocol was last read by MigrateProtocolBasedSeries, which has already run.
            ctx.ExecuteNonQuery("ALTER TABLE Series DROP COLUMN isProtocol");

            // ProtocolItem.protocolVersionFk
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP CONSTRAINT FK_ProtocolItem_ProtocolVersion");
            // The foreign key and the index on protocolVersionFk must both go before the column
            // can be dropped.
            ctx.ExecuteNonQuery("DROP INDEX ProtocolItem.IX_ProtocolItem_ProtocolVersionFk");
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem DROP COLUMN protocolVersionFk");
            // Requires every item to have received a protocol in MigrateProtocolWorkflowData; the
            // new index then covers the new key in place of the dropped one.
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolItem ALTER COLUMN protocolFk UNIQUEIDENTIFIER NOT NULL");
            ctx.ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_ProtocolItem_ProtocolFk] ON [ProtocolItem] ([protocolFk] ASC) WITH (STATISTICS_NORECOMPUTE = OFF)");

            // ProtocolResult
            ctx.ExecuteNonQuery("DROP TABLE ProtocolResult");

            // ProtocolVersion
            ctx.ExecuteNonQuery("DROP TABLE ProtocolVersion");

            // ProtocolFlow
            ctx.ExecuteNonQuery("ALTER TABLE ProtocolFlow DROP COLUMN isDefault");

            // AttributeType.attributeSetFk is no longer optional
            ctx.ExecuteNonQuery("DROP INDEX AttributeType.IX_AttributeType_AttributeSetFk");
            // The index is dropped before the column change and recreated after it, since SQL
            // Server cannot alter a column an index uses. The change fails if any attribute type
            // has no set.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType ALTER COLUMN attributeSetFk UNIQUEIDENTIFIER NOT NULL");
            ctx.ExecuteNonQuery("CREATE INDEX IX_AttributeType_AttributeSetFk ON AttributeType(attributeSetFk ASC)");

            // StaffGroupReportPermission
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroupReportPermission DROP CONSTRAINT FK_StaffGroupReportPermission_ReportType");

            // DeviceSynchronisation
            ctx.ExecuteNonQuery("ALTER TABLE DeviceSynchronisation DROP CONSTRAINT FK_DeviceSynchronisation_SoftwareVersion");
            ctx.ExecuteNonQuery("DROP INDEX DeviceSynchronisation.IX_DeviceSynchronisation_SoftwareVersionFk");
            // Constraint, then index, then column, each removed only once nothing depends on it;
            // the SoftwareVersion rows are deleted only after the last reference to them is gone.
            ctx.ExecuteNonQuery("ALTER TABLE DeviceSynchronisation DROP COLUMN SoftwareVersionFk");
            ctx.ExecuteNonQuery("DELETE FROM SoftwareVersion");

            // CalibrationCheck
            // The cameraCalibrationFk default is dropped only if it exists, and before the
            // column is dropped.
            ctx.ExecuteNonQuery(@"IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[DF__CalibrationCheck__cameraCalibrationFk]') AND type = 'D') alter table CalibrationCheck drop CONSTRAINT [DF__CalibrationCheck__cameraCalibrationFk]");
            // The guarded default drop above clears the way for dropping this column.
            ctx.ExecuteNonQuery("alter table CalibrationCheck drop column cameraCalibrationFk");
            ctx.ExecuteNonQuery("alter table CalibrationCheck drop column rawImageFilename");

            // The defaults on cameraSerialNumber and deviceId are dropped first. Both columns were
            // read by TidyUpCalibrationData, which has already copied them into cameraFk and
            // deviceFk.
            ctx.DropDefault("CalibrationCheck", "cameraSerialNumber");
            ctx.DropDefault("CalibrationCheck", "deviceId");
            ctx.ExecuteNonQuery("alter table CalibrationCheck drop column cameraSerialNumber");
            ctx.ExecuteNonQuery("alter table CalibrationCheck drop column staffUserFk");
            ctx.ExecuteNonQuery("alter table CalibrationCheck drop column deviceId");

            // The three NOT NULL changes rely on TidyUpCalibrationData: staffFk was set on every
            // row, cameraFk on every row that was null, and deviceFk was copied from deviceId.
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ALTER COLUMN deviceFk uniqueidentifier NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ADD CONSTRAINT [FK_CalibrationCheck_Device] FOREIGN KEY ([deviceFk]) REFERENCES [Device] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");

            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ALTER COLUMN cameraFk uniqueidentifier NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ALTER COLUMN staffFk uniqueidentifier NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ADD CONSTRAINT FK_CalibrationCheck_Camera FOREIGN KEY (cameraFk) REFERENCES Camera(id) ON UPDATE  NO ACTION ON DELETE  NO ACTION");
            // staffFk references Staff, matching the staffFk values read from StaffUser in
            // TidyUpCalibrationData.
            ctx.ExecuteNonQuery("ALTER TABLE CalibrationCheck ADD CONSTRAINT FK_CalibrationCheck_Staff FOREIGN KEY (staffFk) REFERENCES Staff(id) ON UPDATE  NO ACTION ON DELETE  NO ACTION");

            // ImageCapture - remove the constraints now, they are not used.
            ctx.DropDefault("ImageCapture", "brightnessAdjustment");
            ctx.DropDefault("ImageCapture", "storageMethod");

            // CameraCalibration table is no longer used.
            ctx.ExecuteNonQuery("alter table ImageCapture drop CONSTRAINT [FK_ImageCapture_CameraCalibration]");
            // The foreign key goes before the column, and the column before the table, since SQL
            // Server rejects dropping a table still referenced by a foreign key.
            ctx.ExecuteNonQuery("alter table ImageCapture drop column cameraCalibrationFk");
            ctx.ExecuteNonQuery("drop table CameraCalibration");

            // DepthImage
            ctx.DropDefault("DepthImage", "isDepth");

            // Organization
            ctx.DropDefault("Organisation", "useLDAP");

            // Users
            ctx.DropDefault("StaffUser", "locked");
            ctx.DropDefault("StaffUser", "enabled");

            // Patient
            ctx.ExecuteNonQuery("ALTER TABLE Patient ALTER COLUMN unitFk UNIQUEIDENTIFIER NOT NULL");
            // Dropped only after MigratePatientData has copied its units and unitFk has been made
            // NOT NULL.
            ctx.ExecuteNonQuery("DROP TABLE PatientOrganisation");
        }
    }
}
