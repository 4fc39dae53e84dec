/*
 * Upgrades a database from schema 23.0 to 24.0. OnMissingUpgradePrecondition reports whether a
 * unit time zone mapping file is needed and complete, and OnUpgrade then runs a fixed sequence of
 * private steps whose order carries dependencies. Most steps are raw SQL or embedded script
 * resources run through base-class helpers, and several branch on IsServer, IsClient or
 * IsCreatingNewDatabase. The largest step turns v3 SeriesOrder rows into Encounter, Order,
 * OrderAttribute and OrderSeries rows, converting scheduled dates to UTC through the unit time
 * zone mappings, then drops the old tables. Other steps add order, device, search and
 * patient-merge structures, move report template names and gender into new homes, and adjust
 * triggers, procedures and data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using NodaTime;
using Dapper;
using HtmlAgilityPack;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion;
using Silhouette.License;


namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// Two registrations, one per IsConnect value, so the same step is picked up for both kinds of
    /// database; the steps themselves branch on IsServer and IsClient, not on this flag.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "23.0", UpgradedSchemaVersion = "24.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "23.0", UpgradedSchemaVersion = "24.0", IsConnect = true)]
    internal class V230_to_V240 : DatabaseUpgradeItem
    {
        /// <summary>
        /// Decides whether the upgrade can go ahead on data alone or needs a unit time zone mapping
        /// file first. It uses the same HasOrderRecordsToMigrate test as MigrateOrders, so a
        /// mapping is demanded only when that method will later load one. The file must exist and
        /// cover every non-deleted unit; an incomplete file is deleted and reported as missing, so
        /// a complete one has to be supplied.
        /// </summary>
        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // A new database has no v3 orders, and an existing one without live SeriesOrder rows
            // needs no conversion, so neither needs mappings.
            if (IsCreatingNewDatabase || !HasOrderRecordsToMigrate())
            {
                return Framework.MissingUpgradePrecondition.None;
            }

            UnitTimeZoneMappingService unitTimeZoneMappingService = new UnitTimeZoneMappingService(DataRootDirectory);

            if (!unitTimeZoneMappingService.MappingFileExists())
            {
                return Framework.MissingUpgradePrecondition.UnitTimezoneMapping;
            }

            // Only non-deleted units are checked, matching the migration query, which inner-joins
            // Unit and skips orders of deleted units. The first column of each row is cast
            // straight to Guid.
            Guid[] unitIds = ExecuteQuery("SELECT id FROM Unit WHERE isDeleted = 0")
                .Select(row => (Guid)row.First())
                .ToArray();

            if (!unitTimeZoneMappingService.IsMappingFileComplete(unitIds))
            {
                // With the partial file removed, the next check finds no file and fails the same
                // way as a missing one.
                unitTimeZoneMappingService.DeleteMappingFileIfExists();

                return Framework.MissingUpgradePrecondition.UnitTimezoneMapping;
            }

            return Framework.MissingUpgradePrecondition.None;
        }

        /// <summary>
        /// Runs every step in a fixed order, and several depend on earlier ones: the Order table
        /// must exist before its trigger, the 'orders.enabled' row before MigrateOrders switches it
        /// on, the Facility attribute type before encounters reference it, the Device table before
        /// the device foreign keys, and gender must be copied before the female column is dropped.
        /// </summary>
        protected override Version OnUpgrade()
        {
            CheckConstraintsIfDataIsValidForNewDatabasesAndCentralUpgrade();
            // Inserts the flag as 'false'; MigrateOrders later updates this same row to 'true'
            // only when v3 orders were migrated, so this step has to come first.
            InsertSilhouetteConfigurationSettings();
            InsertSystemAssessmentTypeAndAttributeModel();
            CreateEncounterAndOrderTables();
            AddLastCentralChangeDateSqlTriggerToOrderTable();
            AddAllowedScopesToIdentityClientTable();
            UpdateStaffGroupWithOrderRights();
            AddWidthAndHeightToImageCapture();
            MoveReportTemplateNameToAssessmentTypeTable();
            UpdateDeletePatientStoredProcedure();
            UpdateDeleteWoundStoredProcedure();
            UpdateDeleteAssessmentStoredProcedure();
            UpdateMoveAssessmentStoredProcedure();
            UpdateChangeAssessmentDateStoredProcedure();
            CreateDeleteOrderStoredProcedure();
            MapUnitsToEncounterFacilities();
            // Runs after MapUnitsToEncounterFacilities so the Facility attribute type exists for
            // the encounter attributes, and after the Encounter and Order tables were created.
            MigrateOrders();
            UpdateNoteClinicalSignsOfInfection();
            UpdateSystemEventDataColumnLength();
            CreatePatientMergeLogTable();
            CreateMergePatientsStoredProcedure();
            RemoveWoundIndexUniqueIndex();
            CreateSearchDefinitionTable();
            // The attribute types inserted here are referenced by the search definition rows
            // written by the next step.
            InsertOrderBasicAttributes();
            InsertOrderSearchDefinition();
            CreateSearchOrderStoredProcedure();
            // Runs after UpdateSystemEventDataColumnLength, so the copy reads the widened data
            // column.
            AddObjectIdColumnToSystemEventTable();
            UpdateSeriesCreatedOrUpdatedSystemEventTrigger();
            CreateDeviceTable();
            // On a server DevicePatient is dropped outright so the following script builds it
            // again; on other databases this step does nothing.
            DropContentsOfDevicePatientTableOnCentral();
            CreateDevicePatientTable();
            PopulateDevicePatientTableOnConnect();
            AddDeviceColumnToImageCaptureTable();
            ConvertLiteAssessmentToPatientAssessment();
            ConvertAttributeLookupValuesFromEmptyToNull();
            SetDefaultTraceImagePermission();
            AddDeviceColumnToViewLogPatient();
            AddGetDeviceFunction();
            AddViewLogPatientTriggerForConnect();
            // Must precede DropFemaleColumnFromPatientTable, because Patient.female is the column
            // it reads.
            MigrateGenderToPatientAttributes();
            DropFemaleColumnFromPatientTable();
            UpdateDataExportStoredProcedures();
            TruncateDatesToSeconds();
            UpdateWoundPatientIndex();

            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Recreates the patient foreign key index as a plain nonclustered index on patientFk
        /// alone; it runs last, after the index on patientFk and woundIndex was dropped.
        /// </summary>
        private void UpdateWoundPatientIndex()
        {
            DropIndex("Wound", "IX_Wound_PatientFk");
            ExecuteNonQuery(@"create nonclustered index [IX_Wound_PatientFk] on [dbo].[Wound]([patientFk] ASC)");
        }

        private void InsertSilhouetteConfigurationSettings()
        {
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('orders.enabled', 'false', 1)");
        }

        private void InsertSystemAssessmentTypeAndAttributeModel()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_InsertSystemAssessmentTypeAndAttributeModel.sql");
        }

        private void CreateEncounterAndOrderTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateEncounterAndOrderTables.sql");
        }

        private void AddAllowedScopesToIdentityClientTable()
        {
            // Server only: adds the column as nullable, fills it for the known client ids, then
            // tightens it to NOT NULL. The last ALTER succeeds only if every IdentityClient row
            // matched one of the two UPDATE filters.
            if (IsServer)
            {
                ExecuteNonQuery(@"ALTER TABLE [IdentityClient] ADD [allowedScopes] nvarchar(128) NULL");
                ExecuteNonQuery("UPDATE IdentityClient SET allowedScopes = 'api' WHERE clientId IN ('silhouette_central','silhouette_lite','silhouette_lite_plus')");
                ExecuteNonQuery("UPDATE IdentityClient SET allowedScopes = 'api integration_api' WHERE clientId = 'integration_engine'");
                ExecuteNonQuery(@"ALTER TABLE [IdentityClient] ALTER COLUMN [allowedScopes] nvarchar(128) NOT NULL");
            }
        }

        private void UpdateStaffGroupWithOrderRights()
        {
            // Adding the column with a default lets SQL Server fill existing staff groups with 0,
            // so NOT NULL holds without a separate update.
            ExecuteNonQuery(@"ALTER TABLE [dbo].[StaffGroup] ADD [orderRights] SMALLINT NOT NULL CONSTRAINT [DF_StaffGroup_orderRights] DEFAULT (0)");
        }

        private void AddWidthAndHeightToImageCapture()
        {
            // Both columns are nullable, so existing captures keep NULL dimensions.
            ExecuteNonQuery(@"ALTER TABLE dbo.ImageCapture ADD width int NULL, height int NULL");
        }

        private void UpdateDeletePatientStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateDeletePatientStoredProcedure.sql");
        }

        private void UpdateDeleteWoundStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateDeleteWoundStoredProcedure.sql");
        }

        private void UpdateDeleteAssessmentStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateDeleteAssessmentStoredProcedure.sql");
        }

        private void UpdateMoveAssessmentStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateMoveAssessmentStoredProcedure.sql");
        }

        private void UpdateChangeAssessmentDateStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateChangeAssessmentDateStoredProcedure.sql");
        }

        private void AddLastCentralChangeDateSqlTriggerToOrderTable()
        {
            // Server only; the shared central-change-date trigger for the Order table is created
            // and then enabled. The Order table must already exist from
            // CreateEncounterAndOrderTables.
            if (!IsServer)
            {
                return;
            }

            ExecuteNonQuery(GetCreateCentralChangeDateSqlTrigger("Order"));
            ExecuteNonQuery(GetEnableCentralChangeDateSqlTrigger("Order"));
        }

        /// <summary>
        /// Copies one report template name per assessment type from the integration output table
        /// into a new AssessmentType column, then drops the old table. Types with no non-blank name
        /// keep NULL.
        /// </summary>
        private void MoveReportTemplateNameToAssessmentTypeTable()
        {
            ExecuteNonQuery("ALTER TABLE [AssessmentType] ADD [reportTemplateName] nvarchar(2048) NULL");

            Dictionary<Guid, List<string>> reportNames = GetAssessmentTypeReportNames();

            foreach (var item in reportNames)
            {
                Guid assessmentTypeId = item.Key;
                List<string> assessmentTypeReportNames = item.Value;
                // The list follows the query's ORDER BY on action name, so the name of the first
                // action in that order wins; actions 'Alpha' and 'Beta' with names 'R1' and 'R2'
                // yield 'R1'.
                string reportName = assessmentTypeReportNames.FirstOrDefault();

                if (assessmentTypeReportNames.Count > 1)
                {
                    Log.Info($"There are multiple integration assessment actions with report template names defined for assessment type '{assessmentTypeId}'. " +
                             $"Report template names: {string.Join(", ", assessmentTypeReportNames)}. " +
                             $"Selecting report template name '{reportName}' to migrate to the assessment type.");
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    ["@assessmentTypeId"] = assessmentTypeId,
                    ["@reportName"] = reportName
                };

                ExecuteNonQuery("update AssessmentType set reportTemplateName = @reportName where id = @assessmentTypeId ", parameters);
            }

            // Dropped only after every type has been updated, since the values are read from it.
            DropTable("AssessmentActionOutputIntegration");
        }

        /// <summary>
        /// Adds the Facility attribute type used for encounters and fills its lookups. A new
        /// database gets two placeholder facilities; an existing one gets one lookup per
        /// non-deleted unit.
        /// </summary>
        private void MapUnitsToEncounterFacilities()
        {
            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier)
                             values('CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D', 'Facility', 1000, 'CA221C51-DF36-443B-8B6A-7094051CBB9E', 2, 1, 0, 'encounter_facility', 1, 'Facility', 1, '', 0)");

            if (IsCreatingNewDatabase)
            {
                ExecuteNonQuery(@"insert into AttributeLookup(id, attributeTypeFk, orderIndex, text)
                               values('2A8737CD-6844-4B56-8B17-84A46BA0A1F9', 'CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D', 0, 'Facility A')");
                ExecuteNonQuery(@"insert into AttributeLookup(id, attributeTypeFk, orderIndex, text)
                               values('95F83085-4B88-47B5-8849-6DE9C2A670FE', 'CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D', 1, 'Facility B')");

                return;
            }

            // Sorting by name fixes orderIndex: units 'East', 'North' and 'West' get 0, 1 and 2.
            object[][] units = ExecuteQuery("select name from Unit where isDeleted = 0 order by name");

            for (int i = 0; i < units.Length; i++)
            {
                object[] row = units[i];
                string unitName = (string)row[0];
                // The lookup id is derived from the unit name, not the unit id; the stored text is
                // the same name that InsertEncounterAndAttributes later writes as an encounter's
                // Facility value.
                Guid id = GuidDeterministic.Create(unitName);

                Dictionary<string, object> parameters = new()
                {
                    ["@unitName"] = unitName,
                    ["@orderIndex"] = i,
                    ["@lookupId"] = id
                };

                ExecuteNonQuery("insert into AttributeLookup(id, attributeTypeFk, orderIndex, text) values(@lookupId, 'CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D', @orderIndex, @unitName)", parameters);
            }
        }

        /// <summary>
        /// Converts v3 SeriesOrder data into the new encounter and order tables. New databases just
        /// drop any v3 tables; existing ones without live orders return early and keep
        /// 'orders.enabled' false. Otherwise it enables orders, adds attribute types only for the
        /// kinds of v3 data present, inserts an encounter and order per v3 order with its
        /// attributes and series links, and finally drops the v3 tables.
        /// </summary>
        private void MigrateOrders()
        {
            if (IsCreatingNewDatabase)
            {
                if (TableExists("SeriesOrderItem"))
                {
                    DropTable("SeriesOrderItem");
                }

                if (TableExists("SeriesOrder"))
                {
                    DropTable("SeriesOrder");
                }

                return;
            }

            if (!HasOrderRecordsToMigrate())
            {
                Log.Info($"There is no v3 Order data to migrate to v4.");
                return;
            }

            EnableOrdersConfiguration();

            bool hasDicomOrderData = HasDicomOrderData();
            bool hasUniversalServiceIdentifier = HasUniversalServiceIdentifierData();

            // OnMissingUpgradePrecondition checks this same file against every non-deleted unit
            // under the same HasOrderRecordsToMigrate condition.
            UnitTimeZoneMappingService unitTimeZoneMappingService = new UnitTimeZoneMappingService(DataRootDirectory);
            IReadOnlyList<UnitTimeZoneMapping> unitTimeZoneMappings = unitTimeZoneMappingService.LoadMappings();

            AssessmentTimeZoneConverter assessmentTimeZoneConverter = new AssessmentTimeZoneConverter(DateTimeZoneProviders.Tzdb, unitTimeZoneMappings);

            // The identifier for the DICOM Study Instance Id attribute type.
            Guid orderAttributeTypeIdStudyInstanceId = new Guid("F2DE9178-0229-4C12-8C3A-9768835233BE");

            // The identifier for the DICOM Requested Procedure Id attribute type.
            Guid orderAttributeTypeIdRequestedProcedureId = new Guid("53A1243B-04DC-47AD-BF0F-33FE026CE0C5");

            // The identifier for the DICOM Procedure Step Id attribute type.
            Guid orderAttributeTypeIdProcedureStepId = new Guid("8774B2C2-3142-4012-8F06-C1ACA3C395DC");

            // The identifier for the DICOM Accession Number attribute type.
            Guid orderAttributeTypeIdAccessionNumber = new Guid("E3C86DA9-E86A-48D3-9051-8A6CD116C676");

            // The identifier for the HL7 UniversalServiceIdentifier Number attribute type.
            Guid orderAttributeIdUniversalServiceIdentifier = new Guid("54B96D62-D6B1-4B86-8BD0-9D603052A95A");

            // Order indexes shift with what exists: with HL7 data the identifier takes 0 and the
            // four DICOM types take 1 to 4; without it the DICOM types take 0 to 3.
            if (hasUniversalServiceIdentifier)
            {
                Log.Info("The system has v3 HL7 Order data and it will be migrated to v4.");
                InsertOrderTextAttributeType(orderAttributeIdUniversalServiceIdentifier, "Universal Service Identifier", "order_universal_service_identifier", 0);
            }

            if (hasDicomOrderData)
            {
                Log.Info("The system has v3 DICOM Order data and it will be migrated to v4.");
                InsertOrderTextAttributeType(orderAttributeTypeIdStudyInstanceId, "Study Instance Id", "order_study_instance_id", hasUniversalServiceIdentifier ? 1 : 0);
                InsertOrderTextAttributeType(orderAttributeTypeIdRequestedProcedureId, "Requested Procedure Id", "order_requested_procedure_id", hasUniversalServiceIdentifier ? 2 : 1);
                InsertOrderTextAttributeType(orderAttributeTypeIdProcedureStepId, "Procedure Step Id", "order_procedure_step_id", hasUniversalServiceIdentifier ? 3 : 2);
                InsertOrderTextAttributeType(orderAttributeTypeIdAccessionNumber, "Accession Number", "order_accession_number", hasUniversalServiceIdentifier ? 4 : 3);
            }

            // The query yields one row per live linked series, or a single row with null series
            // columns when an order has none, so one order can appear in several rows.
            object[][] results = ExecuteQuery(GetSelectSeriesOrderQuery());
            Log.Info($"Starting to migrate v3 Orders to v4. Total to migrate: {results.Length}");

            int migrated = 0;

            // Unit Time Zone may have changed over the course of orders so they must be processed  in order of UTC date not local date to ensure the
            // Order is inserted using the time zone of the Unit at the time the Order was scheduled.
            foreach (object[] row in results)
            {
                // Column positions follow the select list in GetSelectSeriesOrderQuery, so
                // changing either side means changing the other. Optional columns go through
                // GetValueOrDefault so DBNull becomes null.
                Guid id = (Guid)row[0];
                Guid patientId = (Guid)row[1];
                string orderId = (string)row[2];
                DateTime v3ScheduledDate = (DateTime)row[3];
                int v3Status = (int)row[4];
                int? v3MaxCount = GetValueOrDefault<int?>(row[5]);
                // A missing description becomes an empty string, while the other optional text
                // fields stay null.
                string v3Description = GetValueOrDefault<string>(row[6]) ?? string.Empty;
                string v3UniversalServiceIdentifier = GetValueOrDefault<string>(row[7]);
                string unitName = (string)row[8];
                Guid unitId = (Guid)row[9];
                Guid? v3SeriesId = GetValueOrDefault<Guid?>(row[10]);
                DateTime? v3SeriesServerChangeDate = GetValueOrDefault<DateTime?>(row[11]);
                string v3StudyInstanceUid = GetValueOrDefault<string>(row[12]);
                string v3RequestedProcedureId = GetValueOrDefault<string>(row[13]);
                string v3ProcedureStepId = GetValueOrDefault<string>(row[14]);
                string v3AccessionNumber = GetValueOrDefault<string>(row[15]);
                DateTime v3ServerChangeDate = (DateTime)row[16];

                // The v3 date is read through the converter built from the unit mappings and the
                // tz database; the zoned result is turned into UTC by ToDateTimeUtc when the order
                // is inserted.
                ZonedDateTime zonedDateTimeAtLocationWhenOrderScheduled = assessmentTimeZoneConverter.Convert(v3ScheduledDate, unitId, unitDeleted: false);

                // Guards against inserting the same order twice when it appears in several rows:
                // only the first row creates the encounter, order and attributes, and later rows
                // only add series links.
                int orderFoundCount = ExecuteScalar<int>("select count(id) from [dbo].[Order] where id = @orderId", new Dictionary<string, object>{{"@orderId", id}});

                if (orderFoundCount == 0)
                {
                    Guid encounterId = InsertEncounterAndAttributes(patientId, id, orderId, unitName);
                    InsertOrder(id, encounterId, orderId, zonedDateTimeAtLocationWhenOrderScheduled.ToDateTimeUtc(), MapOrderStatusFromV3ToV4(v3Status), v3Description, v3MaxCount, v3ServerChangeDate);
                    
                    // Attribute rows are written only for non-blank values, and only when the
                    // matching attribute types were created above.
                    if (hasUniversalServiceIdentifier && !string.IsNullOrWhiteSpace(v3UniversalServiceIdentifier))
                    {
                        InsertOrderAttribute(id, orderAttributeIdUniversalServiceIdentifier, v3UniversalServiceIdentifier);
                    }

                    if (hasDicomOrderData)
                    {
                        if (!string.IsNullOrWhiteSpace(v3StudyInstanceUid))
                        {
                            InsertOrderAttribute(id, orderAttributeTypeIdStudyInstanceId, v3StudyInstanceUid);
                        }

                        if (!string.IsNullOrWhiteSpace(v3RequestedProcedureId))
                        {
                            InsertOrderAttribute(id, orderAttributeTypeIdRequestedProcedureId, v3RequestedProcedureId);
                        }

                        if (!string.IsNullOrWhiteSpace(v3ProcedureStepId))
                        {
                            InsertOrderAttribute(id, orderAttributeTypeIdProcedureStepId, v3ProcedureStepId);
                        }

                        if (!string.IsNullOrWhiteSpace(v3AccessionNumber))
                        {
                            InsertOrderAttribute(id, orderAttributeTypeIdAccessionNumber, v3AccessionNumber);
                        }
                    }
                }

                // Both series columns are null for orders without a live series link, so no
                // OrderSeries row is written for them.
                if (v3SeriesId.HasValue && v3SeriesServerChangeDate.HasValue)
                {
                    InsertOrderSeries(id, v3SeriesId.Value, v3SeriesServerChangeDate.Value);
                }

                // Counts result rows, not distinct orders: an order with three linked series adds
                // three here and to the final total.
                migrated++;

                if (migrated % 100 == 0)
                {
                    Log.Info($"Migrated {migrated} Orders.");
                }
            }

            // SeriesOrderItem goes first, as its seriesOrderFk column points at SeriesOrder.
            DropTable("SeriesOrderItem");
            DropTable("SeriesOrder");

            Log.Info($"Finished migrating v3 Order data to v4. Total Orders migrated: {migrated}");
        }

        /// <summary>
        /// Turns null or DBNull into default(T), which is null for reference and nullable types,
        /// and casts anything else. A boxed int unboxes directly to int?, so T can be the nullable
        /// form of the stored type.
        /// </summary>
        private T GetValueOrDefault<T>(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return default;
            }

            return (T)value;
        }

        /// <summary>
        /// v3 statuses 0 and 2 both become 0 and 1 stays 1; any other value throws
        /// InvalidOperationException, which propagates out of MigrateOrders.
        /// </summary>
        private static int MapOrderStatusFromV3ToV4(int v3OrderStatus)
        {
            switch (v3OrderStatus)
            {
                case 0: return 0;

                case 1: return 1;

                case 2: return 0;

                default:
                    throw new InvalidOperationException($"V3 Order Status '{v3OrderStatus}' cannot be mapped to V4.");
            }
        }

        private void EnableOrdersConfiguration()
        {
            ExecuteNonQuery("update Configuration set value = 'true' where name = 'orders.enabled'");
        }

        private void InsertOrderAttribute(Guid orderId, Guid attributeTypeId, string value)
        {
            // The row id is built from the order id and attribute type id joined with '|'.
            Guid id = GuidDeterministic.Create($"{orderId}|{attributeTypeId}");
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = id,
                ["@orderId"] = orderId,
                ["@attributeTypeId"] = attributeTypeId,
                ["@value"] = value
            };

            ExecuteNonQuery("insert into OrderAttribute (id, orderFk, attributeTypeFk, value) values (@id, @orderId, @attributeTypeId, @value)", parameters);
        }

        /// <summary>
        /// Creates a visible, optional, exported text attribute type in the order attribute set;
        /// the display name doubles as the export name, and data type, field width and max value of
        /// 64 are the same on every call.
        /// </summary>
        private void InsertOrderTextAttributeType(Guid id, string name, string variableName, int orderIndex)
        {
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = id,
                ["@name"] = name,
                ["@variableName"] = variableName,
                ["@orderIndex"] = orderIndex
            };

            ExecuteNonQuery(@"INSERT INTO AttributeType (id, [name], dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, maxValue, visibilityExpression, identifier)
          VALUES (@id, @name, 231, 'E027BF60-8E66-4380-8662-887DDAB856AC', @orderIndex, 1, 0, @variableName, 1, @name, 1, 64, '', 0)", parameters);
        }

        /// <summary>
        /// Returns live v3 orders of non-deleted units. The SeriesOrderItem join keeps only
        /// non-deleted items whose series is not deleted, and because it is a left join, orders
        /// with no such item still come back once. MigrateOrders reads the columns by index.
        /// </summary>
        private static string GetSelectSeriesOrderQuery()
        {
            return @"select
              so.id,
              so.patientFk,
              so.orderId,
              so.scheduledDate,
              so.status,
              so.maxCount,
              so.description,
              so.universalServiceIdentifier,
              u.name,
              u.id,
              soi.seriesFk,
              soi.serverChangeDate,
              so.studyInstanceUId,
              so.requestedProcedureId,
              so.procedureStepId,
              so.accessionNumber,
              so.serverChangeDate
              from SeriesOrder so
              left join SeriesOrderItem soi on soi.seriesOrderFk = so.id and soi.isDeleted = 0 and not exists (select 1 from Series ds where ds.id = soi.seriesFk and ds.isDeleted <> 0)
              left join Series s on s.id = soi.seriesFk
              inner join Unit u on u.id = so.unitFk
              where so.isDeleted = 0 and u.isDeleted = 0";
        }

        private void InsertOrderSeries(Guid orderId, Guid seriesId, DateTime serverChangeDate)
        {
            // The link id combines the order and series ids; serverChangeDate comes from the v3
            // item row, not the order.
            Guid id = GuidDeterministic.Create($"{orderId}|{seriesId}");
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = id,
                ["@orderId"] = orderId,
                ["@seriesId"] = seriesId,
                ["@serverChangeDate"] = serverChangeDate
            };

            ExecuteNonQuery("insert into OrderSeries (id, orderFk, seriesFk, serverChangeDate) values (@id, @orderId, @seriesId, @serverChangeDate)", parameters);
        }

        /// <summary>
        /// orderDomainId is the order number text, separate from the Guid primary key; the v3
        /// serverChangeDate is written as lastCentralChangeDate.
        /// </summary>
        private void InsertOrder(Guid orderId, Guid encounterId, string orderDomainId, DateTime scheduledDateUtc, int status, string description, int? maxCount, DateTime lastCentralChangeDate)
        {
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = orderId,
                ["@encounterId"] = encounterId,
                ["@orderId"] = orderDomainId,
                ["@scheduledDateUtc"] = scheduledDateUtc,
                ["@status"] = status,
                ["@description"] = description,
                ["@maxCount"] = maxCount,
                ["@lastCentralChangeDate"] = lastCentralChangeDate
            };

            ExecuteNonQuery(@"insert into [Order] (id, encounterFk, orderId, scheduledDateUtc, status, description, maxAssessments, lastCentralChangeDate) values (@id, @encounterId, @orderId, @scheduledDateUtc, @status, @description, @maxCount, @lastCentralChangeDate) ", parameters);
        }

        /// <summary>
        /// Creates the encounter for one order plus two attributes: the order number under the
        /// Order Id attribute type, and the unit name under the Facility type that
        /// MapUnitsToEncounterFacilities created. Returns the encounter id for InsertOrder.
        /// </summary>
        private Guid InsertEncounterAndAttributes(Guid patientId, Guid orderId, string orderDomainId, string unitName)
        {
            // To generate one encounter per order, otherwise a patient would have a single encounter for all their orders.
            Guid encounterId = GuidDeterministic.Create($"{patientId}|{orderId}");
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = encounterId,
                ["@patientId"] = patientId
            };

            ExecuteNonQuery("insert into Encounter (id, patientFk) values (@id, @patientId)", parameters);

            // The Order Id attribute indetifier.
            Guid attributeTypeOrderId = new Guid("45CF35AD-FEE5-4B95-8EF3-7CEC1994C837");
            // Attribute ids combine the encounter id and the stored value, for example
            // '<encounterId>|ORD-1' for order number ORD-1.
            Guid idOrderId = GuidDeterministic.Create($"{encounterId}|{orderDomainId}");
            InsertEncounterAttribute(idOrderId, encounterId, attributeTypeOrderId, orderDomainId);

            // The Facility attributes identifier.
            Guid attributeTypeFacility = new Guid("CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D");
            Guid idFacility = GuidDeterministic.Create($"{encounterId}|{unitName}");
            InsertEncounterAttribute(idFacility, encounterId, attributeTypeFacility, unitName);


            return encounterId;
        }

        private void InsertEncounterAttribute(Guid id, Guid encounterId, Guid attributeTypeId, string value)
        {
            Dictionary<string, object> parameters = new()
            {
                ["@id"] = id,
                ["@encounterId"] = encounterId,
                ["@attributeTypeId"] = attributeTypeId,
                ["@value"] = value
            };

            ExecuteNonQuery("insert into EncounterAttribute (id, encounterFk, attributeTypeFk, value) values (@id, @encounterId, @attributeTypeId, @value)", parameters);
        }

        /// <summary>
        /// True only when both v3 tables exist and SeriesOrder has at least one non-deleted row; a
        /// missing table means there is nothing to migrate.
        /// </summary>
        private bool HasOrderRecordsToMigrate()
        {
            if (!TableExists("SeriesOrder") || !TableExists("SeriesOrderItem"))
            {
                return false;
            }

            int count = ExecuteScalar<int>("SELECT COUNT(id) FROM SeriesOrder WHERE isDeleted = 0");

            return count > 0;
        }

        private bool HasDicomOrderData()
        {
            // True when any live v3 order has at least one of the four DICOM fields; a single such
            // order is enough for all four attribute types to be created.
            int count = ExecuteScalar<int>(@"
             SELECT COUNT(id) FROM SeriesOrder WHERE isDeleted = 0 AND
              (
	              studyInstanceUId is not null or
	              requestedProcedureId is not null or
	              procedureStepId is not null or
	              accessionNumber is not null
              )");

            return count > 0;
        }

        private bool HasUniversalServiceIdentifierData()
        {
            // Counts only non-deleted orders, matching the migration query's filter.
            int count = ExecuteScalar<int>("SELECT COUNT(id) FROM SeriesOrder WHERE isDeleted = 0 AND universalServiceIdentifier IS NOT NULL");

            return count > 0;
        }

        /// <summary>
        /// Groups non-blank report template names by assessment type, using only rows where the
        /// output, its action and the assessment type are all non-deleted. Within each list, names
        /// keep the query's action-name order.
        /// </summary>
        private Dictionary<Guid, List<string>> GetAssessmentTypeReportNames()
        {
            object[][] result = ExecuteQuery(@"
                SELECT aa.assessmentTypeFk, aaoi.reportTemplateName
                FROM AssessmentActionOutputIntegration aaoi
                INNER JOIN AssessmentAction aa ON aa.id = aaoi.assessmentActionFk
                INNER JOIN AssessmentType aType ON aType.id = aa.assessmentTypeFk
                WHERE aaoi.isDeleted = 0 AND aa.isDeleted = 0 AND aType.isDeleted = 0
                ORDER BY aa.name ");

            Dictionary<Guid, List<string>> reportNames = new Dictionary<Guid, List<string>>();

            foreach (object[] row in result)
            {
                Guid assessmentTypeId = (Guid)row[0];
                string reportName = (string)row[1];

                // Null or whitespace names are skipped, so a type whose only names are blank gets
                // no entry and its new column stays NULL.
                if (string.IsNullOrWhiteSpace(reportName))
                {
                    continue;
                }

                if (reportNames.ContainsKey(assessmentTypeId))
                {
                    reportNames[assessmentTypeId].Add(reportName);
                }
                else
                {
                    reportNames.Add(assessmentTypeId, new List<string> { reportName });
                }
            }

            return reportNames;
        }

        private void UpdateNoteClinicalSignsOfInfection()
        {
            // On client, this is handled by an attribute type with ExportSchemaVersion = '24.0'.
            if (IsCreatingNewDatabase)
            {
                // Renames the attribute type matched by its old name; if no row matches, the
                // update changes nothing.
                ExecuteNonQuery(@"update AttributeType
                               set name = 'Clinical Signs of Infection',
                               exportName = 'Details - Clinical Signs of Infection',
                               variableName = 'clinical_signs_of_infection'
                               where name = 'Signs of Critical Colonization or Infection'");
            }
        }

        private void CreateDeleteOrderStoredProcedure()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateDeleteOrderStoredProcedure.sql");
            }
        }

        private void UpdateSystemEventDataColumnLength()
        {
            // Widening to nvarchar(max) keeps existing values, and the column stays nullable.
            ExecuteNonQuery("ALTER TABLE [dbo].[SystemEvent] ALTER COLUMN [data] nvarchar(max) NULL");
        }

        private void CreatePatientMergeLogTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreatePatientMergeLogTable.sql");
        }

        private void CreateMergePatientsStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateMergePatientsStoredProcedure.sql");
        }

        private void CreateDeviceTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateDeviceTable.sql");
        }

        private void DropContentsOfDevicePatientTableOnCentral()
        {
            // Server only: drops the existing DevicePatient table together with its rows so
            // CreateDevicePatientTable can build it again.
            if (IsServer)
            {
                ExecuteNonQuery("DROP TABLE dbo.DevicePatient");
            }
        }

        private void CreateDevicePatientTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateDevicePatientTable.sql");
        }

        private void CreateSearchDefinitionTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateSearchDefinitionAttributeType.sql");
        }

        private void InsertOrderBasicAttributes()
        {
            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier)
                             values('F97F3D24-9F36-A8A2-AB0D-1C7200536FA9', 'Order Number', 231, 'E027BF60-8E66-4380-8662-887DDAB856AC', 0, 1, 0, 'order_orderid', 1, 'Order - Number', 1, '', 1)");
            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier)
                             values('35B6E9E3-9998-A69F-A26D-1C72005514EE', 'Scheduled Date', 58, 'E027BF60-8E66-4380-8662-887DDAB856AC', 1, 1, 0, 'order_scheduleddate', 1, 'Order - Scheduled Date', 2, '', 0)");

            // Status
            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier)
                             values('FAD6475A-0F31-AD1F-B9D6-1C720057A35B', 'Status', 1000, 'E027BF60-8E66-4380-8662-887DDAB856AC', 2, 1, 0, 'order_status', 1, 'Order - Status', 2, '', 0)");

            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier)
                             values('E43014F3-7EB5-AF5D-9695-1C7200EB097C', 'Maximum Assessment Count', 56, 'E027BF60-8E66-4380-8662-887DDAB856AC', 3, 1, 0, 'order_maxassessments', 1, 'Order - Max Assessment Count', 2, '', 0)");

            // Description
            ExecuteNonQuery(@"insert into AttributeType(id, name, dataType, attributeSetFk, orderIndex, isVisible, isRequired, variableName, export, exportName, fieldWidth, visibilityExpression, identifier, isMultiline)
                             values('8BC87770-D51E-A0A6-8594-1C7200EA002A', 'Description', 231, 'E027BF60-8E66-4380-8662-887DDAB856AC', 4, 1, 0, 'order_description', 1, 'Order - Description', 0, '', 0, 1)");

            // Status Lookups
            ExecuteNonQuery(@"insert into AttributeLookup(id, attributeTypeFk, orderIndex, text)
                             values('191FB06D-E755-A782-B6A6-1C720057A39A', 'FAD6475A-0F31-AD1F-B9D6-1C720057A35B', 0, 'Active')");

            ExecuteNonQuery(@"insert into AttributeLookup(id, attributeTypeFk, orderIndex, text)
                             values('33450ABD-4FAC-A007-AD6A-1C720057A3AE', 'FAD6475A-0F31-AD1F-B9D6-1C720057A35B', 1, 'Completed')");
        }

        /// <summary>
        /// Writes the order search layout. Six fixed rows with isFilter 1 take order indexes 0 to
        /// 5; three more attribute types are appended with isFilter 0 only when their isDeleted
        /// flag reads false. With none deleted they get 6, 7 and 8; if only the first is deleted,
        /// the other two get 6 and 7.
        /// </summary>
        private void InsertOrderSearchDefinition()
        {
            bool hasStudyInstanceId = ExecuteScalar<bool>("SELECT isDeleted FROM AttributeType WHERE id = '0B532097-80AC-4918-BDAB-B40F51B16188'");
            bool hasAccessionNumber = ExecuteScalar<bool>("SELECT isDeleted FROM AttributeType WHERE id = '3D0AEF97-E856-47C4-A733-BA88E4DCDDAB'");
            bool hasUsi = ExecuteScalar<bool>("SELECT isDeleted FROM AttributeType WHERE id = '602CD327-38B9-4B37-BC67-10D2AC8046EA'");

            string index =
                @"insert into SearchDefinitionAttributeType (searchType, attributeTypeFk, orderIndex, isFilter) values ";

            // The fixed list ends without a comma, so each optional value starts with one and the
            // statement stays valid however many are added.
            string values =
                @"(1, 'F97F3D24-9F36-A8A2-AB0D-1C7200536FA9', 0, 1),";
            values +=
                @"(1, '45CF35AD-FEE5-4B95-8EF3-7CEC1994C837', 1, 1),";
            values +=
                @"(1, 'CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D', 2, 1),";
            values +=
                @"(1, 'FAD6475A-0F31-AD1F-B9D6-1C720057A35B', 3, 1),";
            values +=
                @"(1, '35B6E9E3-9998-A69F-A26D-1C72005514EE', 4, 1),";
            values +=
                @"(1, '0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF', 5, 1)";

            int lastOrderIndex = 5;

            if (!hasStudyInstanceId)
            {
                lastOrderIndex++;
                values +=
                    $@",(1, '0B532097-80AC-4918-BDAB-B40F51B16188', {lastOrderIndex}, 0)";
            }

            if (!hasAccessionNumber)
            {
                lastOrderIndex++;
                values +=
                    $@",(1, '3D0AEF97-E856-47C4-A733-BA88E4DCDDAB', {lastOrderIndex}, 0)";
            }

            if (!hasUsi)
            {
                lastOrderIndex++;
                values +=
                    $@",(1, '602CD327-38B9-4B37-BC67-10D2AC8046EA', {lastOrderIndex}, 0)";
            }

            // All rows go in as one multi-row INSERT.
            ExecuteNonQuery(index + values);
        }

        /// <summary>
        /// Runs eight scripts in this order; the search order procedure itself comes last, after
        /// the functions, view, string-split function and table type created before it.
        /// </summary>
        private void CreateSearchOrderStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreatePatientTablePatientAttributesFunction.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateOrderTableOrderAttributesFunction.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateNonOrderTableAttributesFunction.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateOrderSearchDefinitionView.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateStringSplitPolyfillTableFunction.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateFilterValuesType.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateSearchOrderHelperFunctions.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateSearchOrderStoredProcedure.sql");
        }

        private void RemoveWoundIndexUniqueIndex()
        {
            DropIndex("Wound", "IX_Wound_patientFk_woundIndex");
        }

        private void AddObjectIdColumnToSystemEventTable()
        {
            // Required for filtering system events by entity type and id.
            ExecuteNonQuery(@"ALTER TABLE [SystemEvent] ADD [objectId] UNIQUEIDENTIFIER NULL");
            // SQL Server converts each data value to a uniqueidentifier; the NOT NULL change that
            // follows requires every row to have received one.
            ExecuteNonQuery(@"UPDATE SystemEvent SET [objectId] = [data]");
            ExecuteNonQuery(@"ALTER TABLE [SystemEvent] ALTER COLUMN [objectId] UNIQUEIDENTIFIER NOT NULL");
        }

        private void UpdateSeriesCreatedOrUpdatedSystemEventTrigger()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateSeriesCreatedOrUpdatedSystemEvent.sql");
            }
        }

        private void PopulateDevicePatientTableOnConnect()
        {
            // Client only: adds one DevicePatient row per Patient row for this device.
            // selectionType is 1 when the patient has a non-deleted encounter with a non-deleted
            // order of status 1, otherwise 0, because MAX over no joined orders is NULL.
            if (IsClient)
            {
                // Patients with orders must be preferred over patient registration so need to set selection type accordingly.
                ExecuteNonQuery(
                    @"INSERT INTO dbo.DevicePatient ( id, patientFk, [date], selectionType, deviceId )
                SELECT  NEWID(), p.id, GETUTCDATE(), CASE WHEN MAX(o.[status]) IS NULL THEN 0 ELSE 1 END, @deviceId
                FROM    dbo.Patient p
                        LEFT OUTER JOIN dbo.Encounter e ON p.id = e.patientFk AND e.isDeleted = 0
                        LEFT OUTER JOIN dbo.[Order] o ON e.id = o.encounterFk AND o.isDeleted = 0 AND o.[status] = 1
                GROUP BY  p.id", new Dictionary<string, object> { { "@deviceId", LicenseHelper.DeviceId } });
            }
        }

        private void AddDeviceColumnToImageCaptureTable()
        {
            // Nullable so existing captures are untouched; the foreign key needs the Device table
            // from CreateDeviceTable.
            ExecuteNonQuery("ALTER TABLE dbo.ImageCapture ADD deviceFk UNIQUEIDENTIFIER NULL");
            ExecuteNonQuery(@"ALTER TABLE dbo.ImageCapture ADD CONSTRAINT FK_ImageCapture_Device FOREIGN KEY (deviceFk) REFERENCES dbo.Device(id)");
        }

        private void ConvertLiteAssessmentToPatientAssessment()
        {
            ExecuteNonQuery("update AssessmentType set type = 1 where id = @id", new Dictionary<string, object> { { "id", DataAccessConstants.SilhouetteLiteAssessmentTypeId } });
        }

        private void AddDeviceColumnToViewLogPatient()
        {
            // Column and foreign key are added in one statement, and existing rows keep NULL.
            ExecuteNonQuery("ALTER TABLE dbo.ViewLogPatient ADD deviceFk UNIQUEIDENTIFIER NULL CONSTRAINT FK__ViewLogPatient__Device FOREIGN KEY REFERENCES dbo.Device(id)");
        }

        private void AddGetDeviceFunction()
        {
            if (IsClient)
            {
                // IsClient - return device from app config.
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateGetDeviceIdFunctionForConnect.sql");
            }
            else
            {
                // IsCentral - amend the device id trigger to populate user-specific device new log fields
                // IsServer - create base function but don't populate any view log fields
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateGetDeviceIdFunctionForCentral.sql");
            }
        }

        private void ConvertAttributeLookupValuesFromEmptyToNull()
        {
            // Only exact empty strings change; values made only of whitespace are kept.
            ExecuteNonQuery(@"update AttributeLookup set value = null where value = ''");
        }

        private void AddViewLogPatientTriggerForConnect()
        {
            // Client only, and ordered in OnUpgrade after AddGetDeviceFunction and the
            // ViewLogPatient device column.
            if (IsClient)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_CreateViewLogPatientTrigger.sql");
            }
        }

        private void SetDefaultTraceImagePermission()
        {
            // Bitwise OR sets bit 32 and keeps the other rights, so rerunning changes nothing: 5
            // becomes 37, and 37 stays 37. Deleted groups are left alone.
            ExecuteNonQuery(@"update StaffGroup set assessmentRights = (assessmentRights | 32) where isDeleted = 0");
        }

        /// <summary>
        /// Copies Patient.female into a gender PatientAttribute for every patient with a non-null
        /// value, deleted patients included, whose attribute row is marked deleted too. Patients
        /// that already have a gender attribute are skipped with a warning, and the summary log
        /// reports how many of the total were written.
        /// </summary>
        private void MigrateGenderToPatientAttributes()
        {
            GenderMigrationInfo[] patients = ExecuteQuery($"SELECT id, female, isDeleted FROM Patient WHERE female IS NOT NULL")
                .Select(GenderMigrationInfo.Parse)
                .ToArray();

            Log.Info($"Will attempt to migrate gender to PatientAttribute for {patients.Length} patients.");

            int numberMigrated = 0;

            foreach (GenderMigrationInfo patient in patients)
            {
                int existingRecordCount = ExecuteScalar<int>("SELECT COUNT(*) FROM PatientAttribute WHERE patientFk = @patientId AND attributeTypeFk = @attributeTypeId", new Dictionary<string, object>
                {
                    { "@patientId", patient.PatientId },
                    { "@attributeTypeId", GenderMigrationInfo.GenderAttributeTypeId }
                });

                if (existingRecordCount > 0)
                {
                    Log.Warn($"Attempted to migrate gender to PatientAttribute for patient with id '{patient.PatientId}' but a record already exists.");
                    continue;
                }

                ExecuteNonQuery(@"INSERT INTO dbo.PatientAttribute ( id, patientFk, attributeTypeFk, [value], isDeleted ) VALUES ( @id, @patientId, @attributeTypeId, @value, @isDeleted )", new Dictionary<string, object>
                {
                    { "@id", patient.PatientAttributeId },
                    { "@patientId", patient.PatientId },
                    { "@attributeTypeId", GenderMigrationInfo.GenderAttributeTypeId },
                    { "@value", patient.Value },
                    { "@isDeleted", patient.IsDeleted }
                });

                numberMigrated++;
            }

            if (numberMigrated == patients.Length)
            {
                Log.Info($"All {patients.Length} patients migrated successfully.");
                return;
            }

            Log.Warn($"Successfully migrated {numberMigrated} out of {patients.Length} patients.");
        }

        private void DropFemaleColumnFromPatientTable()
        {
            // SQL Server refuses to drop a column that a constraint still references, so the
            // constraint is found and dropped first.
            FindAndDropConstraint("Patient", "female");
            DropColumn("Patient", "female");
        }

        private void UpdateDataExportStoredProcedures()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdateGetNonPatientTableAttributes.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdatePopulateAssessmentExportStoredProcedure.sql");
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V230_to_V240_UpdatePopulateWoundStateExportStoredProcedure.sql");
        }

        /// <summary>
        /// Strips milliseconds from Series and WoundState dates on existing databases only:
        /// 10:15:30.457 minus 457 ms gives 10:15:30.000.
        /// </summary>
        private void TruncateDatesToSeconds()
        {
            if (IsCreatingNewDatabase)
            {
                return;
            }

            ExecuteNonQuery("UPDATE Series set date = DATEADD(ms, -DATEPART(ms, date), date)");
            ExecuteNonQuery("UPDATE WoundState set date = DATEADD(ms, -DATEPART(ms, date), date)");
        }

        /// <summary>
        /// Holds one patient row read for the gender migration and derives the new attribute row's
        /// id and text from it.
        /// </summary>
        internal class GenderMigrationInfo
        {
            public static readonly Guid GenderAttributeTypeId = new Guid("24166B5D-7130-4439-A8DE-BAFAAF31EE39");

            public Guid PatientId { get; set; }

            public bool IsDeleted { get; set; }

            public bool IsFemale { get; set; }

            /// <summary>
            /// Built from the attribute type id and patient id joined with '|', so the gender row
            /// id depends on that pair.
            /// </summary>
            public Guid PatientAttributeId => GuidDeterministic.Create($"{GenderAttributeTypeId}|{PatientId}");

            /// <summary>
            /// Only true maps to 'Female' and false gives 'Male'; NULL never reaches here because
            /// the query excludes it.
            /// </summary>
            public string Value
            {
                get
                {
                    if (IsFemale)
                    {
                        return "Female";
                    }

                    return "Male";
                }
            }

            /// <summary>
            /// Reads columns by position, in the id, female, isDeleted order used by the query in
            /// MigrateGenderToPatientAttributes.
            /// </summary>
            public static GenderMigrationInfo Parse(object[] row)
            {
                return new GenderMigrationInfo
                {
                    IsDeleted = (bool)row[2],
                    IsFemale = (bool)row[1],
                    PatientId = (Guid)row[0]
                };
            }
        }
    }
}
