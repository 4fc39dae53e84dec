/*
 * Upgrades the base schema from 21.0 to 22.0 for both connect and non-connect databases. The main
 * change replaces the old WoundState table with dated wound state rows, and series export records
 * move into clinical export tables. Before an existing database is upgraded,
 * OnMissingUpgradePrecondition requires a unit time zone mapping that covers every undeleted unit.
 * OnUpgrade then runs a fixed sequence: the old WoundState is renamed aside, new tables come from
 * named SQL script resources, and each old row becomes an open state plus, when healed, a healed
 * state. Their local dates become zoned times through that mapping. Wounds left with no state get
 * an assumed open state, and then the old table is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// Upgrade code for 21.0 to 22.0.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "21.0", UpgradedSchemaVersion = "22.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "21.0", UpgradedSchemaVersion = "22.0", IsConnect = true)]
    internal class V210_to_V220 : DatabaseUpgradeItem
    {
        /// <summary>
        /// RenameExistingWoundStateTable gives the old table this name, and MigrateWoundStates
        /// drops it by this name. The query in MigrateExistingWoundStates spells the same name out
        /// literally, so the two must change together.
        /// </summary>
        private const string OldWoundStateTableName = "WoundState_old";

        /// <summary>
        /// Attribute lookup ids that mark a new WoundState row as open or healed. Each is also part
        /// of the text behind the generated state ids, so the open and healed rows built from one
        /// old state never share an input.
        /// </summary>
        private static readonly Guid WoundStateAttributeLookupOpen = new Guid("62FFBD6A-73CD-A77C-99E4-1B31008288AE");
        private static readonly Guid WoundStateAttributeLookupHealed = new Guid("C57F198A-DB09-A19B-914B-1B310082D5F6");

        /// <inheritdoc/>
        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // New databases have no existing wound states to migrate so don't check for prerequisites
            if (IsCreatingNewDatabase)
            {
                // A new database has no old wound states to convert, so neither the mapping's
                // presence nor its completeness is checked.
                return Framework.MissingUpgradePrecondition.None;
            }

            // Check unit timezone mapping file is present (will be manually created when upgrading from 21.0)
            var timeZoneMappingService = new UnitTimeZoneMappingService(DataRootDirectory);
            // The mapping is looked up under DataRootDirectory, the same location
            // MigrateWoundStates loads it from later in the upgrade.
            if (!timeZoneMappingService.MappingFileExists())
            {
                return Framework.MissingUpgradePrecondition.UnitTimezoneMapping;
            }

            // Check mappings exist for each current unit in database
            var unitIds = ExecuteQuery("SELECT id FROM Unit WHERE isDeleted = 0").Select(row => (Guid)row.First()).ToArray();
            // Only units with isDeleted = 0 must appear in the mapping; deleted units are still
            // converted later, with their deleted flag passed to the converter.
            if (!timeZoneMappingService.IsMappingFileComplete(unitIds))
            {
                // Remove incomplete mapping file to prevent possible mistakes on future upgrade retries
                timeZoneMappingService.DeleteMappingFileIfExists();
                return Framework.MissingUpgradePrecondition.UnitTimezoneMapping;
            }

            return Framework.MissingUpgradePrecondition.None;
        }

        /// <inheritdoc/>
        protected override Version OnUpgrade()
        {
            AddVisibilityExpressionColumnToAttributeTypeTable();

            // Order matters here: the old table is renamed before CreateWoundStateTables, and the
            // attribute set script runs before MigrateWoundStates inserts rows into the new
            // WoundState. The trigger, procedures and indexes follow once the data is in place.
            RenameExistingWoundStateTable();
            CreateWoundStateTables();
            CreateWoundStateAttributeSetAndTypes();
            MigrateWoundStates();
            AddLastCentralChangeDateSqlTriggerToWoundState();
            UpdateDeleteAssessmentStoredProcedure();
            UpdateDeleteWoundStoredProcedure();
            UpdateDeletePatientStoredProcedure();
            UpdateMoveAssessmentStoredProcedure();
            CreateChangeAssessmentDateStoredProcedure();
            UpdateWoundStateExportColumnNames();
            AddWoundStateIndexes();
            CreateDeleteWoundStateStoredProcedure();

            // Series export rows are copied into the clinical export tables before the series
            // tables are dropped; swapping the last two steps would lose that data.
            CreateClinicalExportTables();
            MigrateSeriesExportData();
            DropSeriesExportTables();

            CreateGetNonPatientTablePatientAttributeFunction();
            CreatePopulateWoundStateExportDataStoredProcedure();
            UpdatePopulateAssessmentExportDataStoredProcedure();

            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Must run after RenameExistingWoundStateTable has moved the old table aside, because
        /// InsertWoundState later writes into the WoundState this script provides.
        /// </summary>
        private void CreateWoundStateTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateWoundStateTables.sql");
        }

        /// <summary>
        /// For an existing database, loads the unit mappings and builds one converter on the
        /// NodaTime Tzdb provider, shared by both passes. Old states are converted first, then
        /// wounds still lacking a state are filled in. The old table is dropped whether or not a
        /// new database is being created.
        /// </summary>
        private void MigrateWoundStates()
        {
            if (!IsCreatingNewDatabase)
            {
                var timeZoneMappingService = new UnitTimeZoneMappingService(DataRootDirectory);
                var unitMappings = timeZoneMappingService.LoadMappings();
                var timeZoneConverter = new AssessmentTimeZoneConverter(NodaTime.DateTimeZoneProviders.Tzdb, unitMappings);

                MigrateExistingWoundStates(timeZoneConverter);
                CreateOpenWoundStatesForWoundsWithoutStates(timeZoneConverter);
            }

            // Drop the old WoundState table
            DropTable(OldWoundStateTableName, "dbo");
        }

        /// <summary>
        /// Reads each old state joined through its wound, patient and unit, so the inner joins
        /// leave out any state whose wound, patient or unit row is missing. Each row yields an open
        /// state at the converted creationDate and, when healedDate is set, a healed state at the
        /// converted healedDate. Both carry the old serverChangeDate as lastCentralChangeDate.
        /// </summary>
        private void MigrateExistingWoundStates(AssessmentTimeZoneConverter converter)
        {
            // Get list of wound states that have parent wounds and units
            // Join also on isDeleted for state and parent wounds, so that connect instances do not get a mix of both
            var states = ExecuteQuery(@"SELECT ws.woundFk, ws.creationDate, ws.healedDate, ws.isDeleted, u.id, u.isDeleted, w.isDeleted, ws.Id, ws.serverChangeDate
            FROM WoundState_old AS ws
            INNER JOIN Wound w ON w.id = ws.woundFk
            INNER JOIN Patient p ON p.id = w.patientFk
            INNER JOIN Unit u ON u.id = p.unitFk");

            // Columns are read by position in SELECT order: wound id, creation date, healed date,
            // state deleted, unit id, unit deleted, wound deleted, state id, server change date.
            foreach (var state in states)
            {
                var woundId = (Guid)state[0];
                var creationDate = (DateTime)state[1];
                // A null or DBNull.Value healedDate both become a null DateTime?, which skips the
                // healed state below.
                var healedDate = state[2] != null && state[2] != DBNull.Value ? (DateTime?)state[2] : null;
                var isStateDeleted = (bool)state[3];
                var unitId = (Guid)state[4];
                var isUnitDeleted = (bool)state[5];
                var isWoundDeleted = (bool)state[6];
                var woundStateId = (Guid)state[7];

                // The state is deleted if either it or the parent wound is deleted
                var isDeleted = isStateDeleted || isWoundDeleted;

                // Convert the local datetimes
                var convertedCreationDate = converter.Convert(creationDate, unitId, isUnitDeleted);

                // Carry forward the history change date for the old open state
                var stateHistoryDate = (DateTime)state[8];
                // The id is built from the text of the old state id, a bar and the lookup id; for
                // an old id X the open row uses "X|" plus the open lookup id and the healed row
                // "X|" plus the healed lookup id.
                var openStateId = GuidDeterministic.Create($"{woundStateId}|{WoundStateAttributeLookupOpen}");
                InsertWoundState(openStateId, woundId, convertedCreationDate, isDeleted, WoundStateAttributeLookupOpen, stateHistoryDate);

                if (healedDate.HasValue)
                {
                    // Create a wound state for the healed date
                    var convertedHealedDate = converter.Convert(healedDate.Value, unitId, isUnitDeleted);
                    var healedStateId = GuidDeterministic.Create($"{woundStateId}|{WoundStateAttributeLookupHealed}");
                    InsertWoundState(healedStateId, woundId, convertedHealedDate, isDeleted, WoundStateAttributeLookupHealed, stateHistoryDate);
                }
            }
        }

        private void UpdateDeleteAssessmentStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_UpdateDeleteAssessmentStoredProcedure.sql");
        }

        private void UpdateDeletePatientStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_UpdateDeletePatientStoredProcedure.sql");
        }

        private void UpdateDeleteWoundStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_UpdateDeleteWoundStoredProcedure.sql");
        }

        private void UpdateMoveAssessmentStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_UpdateMoveAssessmentStoredProcedure.sql");
        }

        private void CreateChangeAssessmentDateStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateChangeAssessmentDateStoredProcedure.sql");
        }

        private void CreateDeleteWoundStateStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateDeleteWoundStateStoredProcedure.sql");
        }

        /// <summary>
        /// Finds wounds with no row in the new WoundState, which after MigrateExistingWoundStates
        /// means wounds that had no old state. Run before that pass, it would give every wound an
        /// extra assumed open state.
        /// </summary>
        private void CreateOpenWoundStatesForWoundsWithoutStates(AssessmentTimeZoneConverter converter)
        {
            // If a wound has no states create an assumed one for the creation date
            var woundsWithoutStates = ExecuteQuery(@"SELECT w.id, w.isDeleted, w.serverChangeDate, u.id, u.isDeleted
            FROM Wound AS w
            LEFT JOIN WoundState ws on ws.woundFk = w.id
            INNER JOIN Patient p ON p.id = w.patientFk
            INNER JOIN Unit u ON u.id = p.unitFk
            WHERE ws.id IS NULL");

            foreach (var wound in woundsWithoutStates)
            {
                var woundId = (Guid)wound[0];
                var isDeleted = (bool)wound[1];
                var lastCentralChangeDate = (DateTime)wound[2];
                // The assumed date starts from the wound's serverChangeDate, which also stays as
                // the row's lastCentralChangeDate.
                var wStateHistoryDate = lastCentralChangeDate;

                // Prefer to use the audit log creation date where possible, otherwise fallback to the serverChange date.
                var auditLogCreationDate = GetWoundCreationDate(woundId);
                // The audit log time wins only when it is earlier. For example, an audit time of
                // 08:00 against a serverChangeDate of 10:00 gives 08:00, while a later or missing
                // audit time keeps 10:00.
                if (auditLogCreationDate.HasValue && auditLogCreationDate.Value < wStateHistoryDate)
                {
                    wStateHistoryDate = auditLogCreationDate.Value;
                }

                var unitId = (Guid)wound[3];
                var isUnitDeleted = (bool)wound[4];

                // These times are UTC server values rather than the local times Convert handles,
                // so the kind is marked Utc and ConvertUtc is used.
                var converted = converter.ConvertUtc(DateTime.SpecifyKind(wStateHistoryDate, DateTimeKind.Utc), unitId, isUnitDeleted);
                
                // With no old state to draw on, the wound id takes the old state id's place in the
                // id text.
                var openStateId = GuidDeterministic.Create($"{woundId}|{WoundStateAttributeLookupOpen}");
                InsertWoundState(openStateId, woundId, converted, isDeleted, WoundStateAttributeLookupOpen, lastCentralChangeDate);
            }
        }

        /// <summary>
        /// Looks for an AuditLog entry on the wound's id property with a null or empty old value,
        /// which marks its creation. TOP 1 yields at most one changedDate, and no match gives null.
        /// </summary>
        private DateTime? GetWoundCreationDate(Guid woundId)
        {
            var queryParameters = new Dictionary<string, object>
            {
                { "@woundId", woundId }
            };

            var date = ExecuteScalar<DateTime?>(@"SELECT TOP 1 a.changedDate FROM AuditLog a
          INNER JOIN AuditLogControl alc ON alc.id = a.auditLogControlFK
          WHERE a.objectId = @woundId
            AND (a.oldValue IS NULL OR a.oldValue = '')
            AND alc.objectProperty = 'id'
            AND alc.objectType = 'Wound'", queryParameters);

            return date;
        }

        /// <summary>
        /// The zone id from the ZonedDateTime goes into timeZoneId, and the same moment as a
        /// DateTimeOffset, carrying its offset, goes into date.
        /// </summary>
        private void InsertWoundState(
            Guid woundStateId,
            Guid woundId,
            NodaTime.ZonedDateTime convertedDate,
            bool isWoundStateDeleted,
            Guid attributeLookupId,
            DateTime lastCentralChangeDate)
        {
            var queryParameters = new Dictionary<string, object>
            {
                { "@woundId", woundId },
                { "@attributeLookupId", attributeLookupId },
                { "@zone", convertedDate.Zone.Id },
                { "@date", convertedDate.ToDateTimeOffset() },
                { "@isWoundStateDeleted", isWoundStateDeleted },
                { "@woundStateId", woundStateId },
                { "@lastCentralChangeDate", lastCentralChangeDate }
            };

            ExecuteNonQuery(@"INSERT INTO WoundState (id, attributeLookupFk, woundFk, timeZoneId, date, isDeleted, lastCentralChangeDate)
          VALUES (@woundStateId, @attributeLookupId, @woundId, @zone, @date, @isWoundStateDeleted, @lastCentralChangeDate)", queryParameters);
        }

        /// <summary>
        /// Constraints are dropped and primary keys renamed with an _old suffix before the table is
        /// renamed. This lets the new WoundState reuse those names without a clash; a key named K
        /// becomes K_old.
        /// </summary>
        private void RenameExistingWoundStateTable()
        {
            var constraints = GetTableConstraintNames("WoundState");
            foreach (var constraint in constraints)
            {
                DropConstraint("WoundState", constraint, "dbo");
            }

            var primaryKeys = GetTableKeyNames("WoundState");
            foreach (var primaryKey in primaryKeys)
            {
                ExecuteScript($"sp_rename '{primaryKey}', '{primaryKey}_old'");
            }

            ExecuteScript("sp_rename 'WoundState', 'WoundState_old'");
        }

        /// <summary>
        /// Runs before MigrateWoundStates, whose inserts set attributeLookupFk to the open and
        /// healed lookup ids.
        /// </summary>
        private void CreateWoundStateAttributeSetAndTypes()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateWoundStateAttributeSetAndTypes.sql");
        }

        /// <summary>
        /// The column is nullable, so existing AttributeType rows simply get NULL and need no
        /// default.
        /// </summary>
        private void AddVisibilityExpressionColumnToAttributeTypeTable()
        {
            ExecuteNonQuery("ALTER TABLE [dbo].[AttributeType] ADD [visibilityExpression] nvarchar(256) NULL");
        }
        
        /// <summary>
        /// Only server databases get the lastCentralChangeDate trigger; it is created first and
        /// then enabled.
        /// </summary>
        private void AddLastCentralChangeDateSqlTriggerToWoundState()
        {
            if (!IsServer)
            {
                return;
            }

            ExecuteNonQuery(GetCreateCentralChangeDateSqlTrigger("WoundState"));
            ExecuteNonQuery(GetEnableCentralChangeDateSqlTrigger("WoundState"));
        }

        /// <summary>
        /// Prefixes "Wound State - " onto the export name of every type in the given attribute set
        /// except the one type excluded by id. For example, "Size" becomes "Wound State - Size";
        /// running it again would prefix the name again.
        /// </summary>
        private void UpdateWoundStateExportColumnNames()
        {
            var queryParameters = new Dictionary<string, object>
            {
                { "@woundStateAttributeSetId", new Guid("31FD9717-B264-A8D5-9B0D-1B31007BAD98") },
                { "@woundStateAttributeTypeId", new Guid("56A71C1C-214E-46AD-8A74-BB735AB87B39") }
            };

            ExecuteNonQuery(@"UPDATE AttributeType
            SET exportName = 'Wound State - ' + exportName
            WHERE attributeSetFk = @woundStateAttributeSetId AND id <> @woundStateAttributeTypeId ", queryParameters);
        }

        /// <summary>
        /// Both indexes are built on the new WoundState table, after its data has been migrated.
        /// </summary>
        private void AddWoundStateIndexes()
        {
            // Support wound state report and export joining
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX[IX_WoundState_SeriesFk] ON [dbo].[WoundState] ([seriesFk] ASC)");

            // Support finding current wound state for wound in automatic series detection
            ExecuteNonQuery("CREATE NONCLUSTERED INDEX[IX_WoundState_WoundFk] ON [dbo].[WoundState] ([woundFk] ASC)");
        }

        private void CreateGetNonPatientTablePatientAttributeFunction()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateGetNonPatientTableAttributes.sql");
        }

        private void CreatePopulateWoundStateExportDataStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreatePopulateWoundStateExportStoredProcedure.sql");
        }

        private void UpdatePopulateAssessmentExportDataStoredProcedure()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_UpdatePopulateAssessmentExportStoredProcedure.sql");
        }

        /// <summary>
        /// Must precede MigrateSeriesExportData, which inserts into ClinicalExport and
        /// ClinicalExportUnit.
        /// </summary>
        private void CreateClinicalExportTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V210_to_V220_CreateClinicalExportTables.sql");
        }

        /// <summary>
        /// Each SeriesExport row keeps its id and becomes a ClinicalExport with exportType 0. Each
        /// SeriesExportUnit keeps its id, with seriesExportFk copied into clinicalExportFk, so unit
        /// rows still point at their copied export.
        /// </summary>
        private void MigrateSeriesExportData()
        {
            ExecuteNonQuery(@"INSERT INTO ClinicalExport (id, exportType, status, createdDateTime, fromDateTime, toDateTime, fileName, hangFireJobId, patientFk, staffUserFk, assessmentTypeFk, isDeleted, serverChangeDate)
          SELECT id, 0 as exportType, status, createdDateTime, fromDateTime, toDateTime, fileName, hangFireJobId, patientFk, staffUserFk, assessmentTypeFk, isDeleted, serverChangeDate FROM SeriesExport");

            ExecuteNonQuery(@"INSERT INTO ClinicalExportUnit (id, clinicalExportFk, unitFk, isDeleted, serverChangeDate)
          SELECT id, seriesExportFk, unitFk, isDeleted, serverChangeDate FROM SeriesExportUnit");
        }

        /// <summary>
        /// SeriesExportUnit goes first, before SeriesExport, the table its rows refer to through
        /// seriesExportFk.
        /// </summary>
        private void DropSeriesExportTables()
        {
            DropTable("SeriesExportUnit", "dbo");
            DropTable("SeriesExport", "dbo");
        }
    }
}
