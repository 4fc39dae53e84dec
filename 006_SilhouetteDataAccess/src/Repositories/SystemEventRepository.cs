/*
 * Reads and maintains the SystemEvent queue. It records new events, fetches unprocessed events in
 * oldest-first batches, and deletes old rows in bounded batches. Batches are fetched per category:
 * patient, assessment, progress note, order, wound and message. The "to process" readers pair each
 * event with active assessment actions whose trigger bits and unit scope match, then fold the
 * one-row-per-action results into one SystemEventData per event. The "do not require processing"
 * readers keep the opposite set: events for which the count of matching actions is zero. Methods
 * that run SQL open and dispose their own connection, command and reader, so nothing persists
 * between calls except the static logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Infrastructure;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Every reader that takes an event type checks it against the category test for that reader
    /// before any SQL runs. A type from the wrong category throws ArgumentException and never
    /// reaches the database.
    /// </summary>
    public class SystemEventRepository : ISystemEventRepository
    {
        /// <summary>
        /// Logger shared by all instances of the repository. It is used only to warn about
        /// unparseable source patient ids in GetPatientSystemEventsThatDoNotRequireProcessing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SystemEventRepository));

        /// <summary>
        /// Builds the event through SystemEvent.CreateNew and saves it with Save(true) before
        /// returning, so the caller receives the same instance that was persisted. A failing save
        /// propagates and nothing is returned.
        /// </summary>
        public SystemEvent Create(SilhouetteSystemEvent eventType, string data, Guid objectId)
        {
            SystemEvent systemEvent = SystemEvent.CreateNew(eventType, data, objectId);
            systemEvent.Save(true);
            return systemEvent;
        }

        /// <summary>
        /// Delegates to SystemEvent.SelectNonProcessedByEventType with PatientDeleted and the
        /// patient id. What counts as non-processed, and what comes back when no such event exists,
        /// is decided by that method.
        /// </summary>
        public SystemEvent GetNonProcessedPatientDeletedSystemEvent(Guid patientId)
        {
            return SystemEvent.SelectNonProcessedByEventType(SilhouetteSystemEvent.PatientDeleted, patientId);
        }

        /// <summary>
        /// Returns unprocessed events of a patient event type, each paired with the assessment
        /// actions it should trigger. The SQL yields one row per event and matching action, and
        /// AggregateSystemEventData folds those rows into one SystemEventData per event in creation
        /// order. Rows exist only where at least one action matches, so events with no match never
        /// appear here.
        /// </summary>
        public List<SystemEventData> GetPatientSystemEventsToProcess(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsPatientSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }
            // The inner query takes TOP(@fetch) joined rows, oldest first, whose objectId is a
            // patient with a note of the patient-details assessment type. The limit counts joined
            // rows, not distinct events, so a patient with two such notes fills two slots. The
            // outer join attaches every active action of that type whose trigger bits overlap
            // @eventType and whose unit scope covers the patient's unit. Example: batchSize 10
            // where three rows find no action gives at most seven events.
            string query = String.Format(@"SELECT aa.id as AssessmentActionId, SystemEventId
                       , PatientId
                       , AssessmentTypeVersionId
                       , SystemEventType
                       , CASE WHEN SystemEventType = {0}
					               THEN SystemEventData
					             ELSE NULL
					             END as SourcePatientId
                    FROM (SELECT TOP (@fetch) se.id as SystemEventId, se.createdDate as CreatedDate
                                 , patient.id as PatientId, patient.unitFk as UnitId
                                 , atype.id as AssessmentTypeId, atv.id as AssessmentTypeVersionId
                                 , se.eventType as SystemEventType
                                 , se.data as SystemEventData
                            FROM SystemEvent as se
                                 INNER JOIN Patient patient on patient.id = se.objectId
                                 INNER JOIN PatientNote patientNote on patientNote.patientFk = patient.id
                                 INNER JOIN AssessmentTypeVersion atv on atv.id = patientNote.assessmentTypeVersionFk
                                 INNER JOIN AssessmentType aType on aType.id = atv.assessmentTypeFk and aType.id = @patientDetailsAssessmentType
                            WHERE se.eventType = @eventType
                              AND se.processedDate IS NULL
                              AND se.isDeleted = 0
                              AND aType.isDeleted = 0
                              AND atv.isDeleted = 0
                            ORDER BY se.createdDate) systemEvent
                    INNER JOIN AssessmentAction aa on aa.assessmentTypeFk = systemEvent.AssessmentTypeId
                    WHERE aa.isDeleted = 0
                      AND aa.status = 1
                      AND aa.triggerType & @eventType <> 0
                      AND (aa.allUnits = 1 OR systemEvent.UnitId IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id))
                    ORDER BY systemEvent.CreatedDate", (int)SilhouetteSystemEvent.PatientMerged);

            // One entry per (event, action) row. An event matched by three actions contributes
            // three entries, which AggregateSystemEventData later merges into one.
            var events = new List<FetchSystemEventMetaData>();
            // Connection, command and reader sit in nested using blocks, so all three are disposed
            // even when reading throws.
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    // The patient-details assessment type id restricts the note join. Without it,
                    // any note of the patient would bring in the actions of its own assessment
                    // type.
                    selectCommand.AddParameterWithValue("@patientDetailsAssessmentType", DbType.Guid, PatientDetailsIds.DetailsAssessmentTypeId);
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    // @fetch feeds TOP in the inner query, capping joined rows before any actions
                    // are attached.
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        // Ordinals are looked up once by column alias rather than by position, so
                        // reordering the SELECT list does not break these reads. SystemEventType
                        // is looked up again on each row instead.
                        int assessmentActionIdOrdinal = dataReader.GetOrdinal("AssessmentActionId");
                        int systemEventIdOrdinal = dataReader.GetOrdinal("SystemEventId");
                        int patientIdOrdinal = dataReader.GetOrdinal("PatientId");
                        int assessmentTypeVersionIdOrdinal = dataReader.GetOrdinal("AssessmentTypeVersionId");
                        int sourcePatientIdOrdinal = dataReader.GetOrdinal("SourcePatientId");
                        while (dataReader.Read())
                        {
                            Guid assessmentActionId = dataReader.GetGuid(assessmentActionIdOrdinal);
                            Guid systemEventId = dataReader.GetGuid(systemEventIdOrdinal);
                            Guid patientId = dataReader.GetGuid(patientIdOrdinal);
                            Guid assessmentTypeVersionId = dataReader.GetGuid(assessmentTypeVersionIdOrdinal);
                            var systemEventType = (SilhouetteSystemEvent)dataReader.GetInt32(dataReader.GetOrdinal("SystemEventType"));
                            Guid? sourcePatientId = null;
                            Guid sourcePatientIdGuid;
                            // SourcePatientId is NULL unless the event type is PatientMerged,
                            // whose integer value is formatted into the CASE. A non-null value
                            // that does not parse as a Guid is dropped silently and the row keeps
                            // a null source. GetPatientSystemEventsThatDoNotRequireProcessing logs
                            // a warning in the same case.
                            if (!dataReader.IsDBNull(sourcePatientIdOrdinal) && Guid.TryParse(dataReader.GetString(sourcePatientIdOrdinal), out sourcePatientIdGuid))
                            {
                                sourcePatientId = sourcePatientIdGuid;
                            }

                            // AssessmentId is Guid.Empty for every patient row. The AssessmentId
                            // comparison in AggregateSystemEventData therefore never fails for
                            // patient events.
                            var metaData = new FetchSystemEventMetaData
                                               {
                                                   AssessmentId = Guid.Empty,
                                                   AssessmentTypeVersionId = assessmentTypeVersionId,
                                                   AssessmentActionId = assessmentActionId,
                                                   PatientId = patientId,
                                                   SystemEventId = systemEventId,
                                                   SystemEventType = systemEventType,
                                                   SourcePatientId = sourcePatientId
                                               };
                            events.Add(metaData);
                        }
                    }
                }
            }
            // Groups rows by SystemEventId. If one event produced several rows that disagree on
            // AssessmentTypeVersionId (for instance, notes pointing at different type versions),
            // this call throws InvalidOperationException.
            return AggregateSystemEventData(events);
        }

        /// <summary>
        /// Returns unprocessed, non-deleted events of a patient event type for which the single
        /// action AssessmentAction.PatientAssessmentActionId does not apply. Results come oldest
        /// first, at most batchSize of them, one SystemEventData per returned row with no action
        /// ids.
        /// </summary>
        public IList<SystemEventData> GetPatientSystemEventsThatDoNotRequireProcessing(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsPatientSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }

            // The correlated subquery counts that action only when it is active, not deleted,
            // covers the patient's unit or all units, and has every bit of @eventType in
            // triggerType; the event is kept when the count is zero. Example: triggerType 6 and
            // eventType 4 gives 6 & 4 = 4, so the action applies and the event is excluded. This
            // "= @eventType" test is stricter than the "<> 0" overlap test in the to-process
            // queries when the event value has several bits. OFFSET/FETCH needs the ORDER BY and
            // keeps the oldest @fetch rows.
            string query = String.Format(@"SELECT sysEvent.id as SystemEventId, patient.Id as PatientId
                     , CASE WHEN sysEvent.eventType = {0}
					             THEN sysEvent.data
					           ELSE NULL
					           END as SourcePatientId

                    FROM SystemEvent as sysEvent
                    INNER JOIN Patient patient on patient.id = sysEvent.objectId
                    WHERE sysEvent.eventType = @eventType AND sysEvent.processedDate IS NULL AND
                          sysEvent.isDeleted = 0 AND
                        (
	                        SELECT COUNT(aa.id)
                          FROM AssessmentAction aa
	                        WHERE aa.id = @assessmentActionId
	                        AND aa.isDeleted = 0
	                        AND aa.status = 1
	                        AND aa.triggerType & @eventType = @eventType
	                        AND (
		                          aa.allUnits = 1
		                           OR
		                          patient.unitFk IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id)
		                          )
                        ) = 0
                    ORDER BY sysEvent.createdDate
                    OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY", (int)SilhouetteSystemEvent.PatientMerged);

            List<SystemEventData> events = new List<SystemEventData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    // Binds the fixed patient action id, so the zero-count check is about this one
                    // action and not about actions of any assessment type.
                    selectCommand.AddParameterWithValue("@assessmentActionId", DbType.Guid, AssessmentAction.PatientAssessmentActionId);
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Columns are read by position 0 to 2. The SELECT order SystemEventId,
                            // PatientId, SourcePatientId must therefore be kept.
                            Guid systemEventId = dataReader.GetGuid(0);
                            Guid patientId = dataReader.GetGuid(1);
                            Guid? sourcePatientId = null;
                            if (!dataReader.IsDBNull(2))
                            {
                                string sourcePatientIdString = dataReader.GetString(2);
                                Guid sourcePatientIdGuid;
                                if (Guid.TryParse(sourcePatientIdString, out sourcePatientIdGuid))
                                {
                                    sourcePatientId = sourcePatientIdGuid;
                                }
                                else
                                {
                                    // The event is still returned, with a null source patient;
                                    // only the raw string is logged.
                                    Log.WarnFormat("Unexpected source patient id (guid) string: '{0}'", sourcePatientIdString);
                                }
                            }

                            // The event type comes from the argument, not from the row. The WHERE
                            // clause filters on the same value, so the two always agree.
                            events.Add(new SystemEventData(systemEventId, patientId, eventType, sourcePatientId));
                        }
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Progress-note counterpart of the patient variant. The event's objectId is a progress
        /// note revision, the patient is reached through the note, and the unit scope uses the unit
        /// the note was created in. The action checked is
        /// AssessmentAction.ProgressNoteAssessmentActionId, and no source patient is read.
        /// </summary>
        public IList<SystemEventData> GetProgressNoteSystemEventsThatDoNotRequireProcessing(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsProgressNoteSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }

            // The event is kept when the ProgressNoteAssessmentActionId action is deleted or
            // inactive, lacks some bit of @eventType, or covers neither all units nor
            // pn.createdInUnitFk. Results are the oldest @fetch such rows.
            string query = @"SELECT sysEvent.id as SystemEventId, patient.Id as PatientId
                    FROM SystemEvent as sysEvent
                    INNER JOIN ProgressNoteRevision pnr on pnr.id = sysEvent.objectId
                    INNER JOIN ProgressNote pn on pn.id = pnr.progressNoteFk
                    INNER JOIN Patient patient on patient.id = pn.patientFk
                    WHERE sysEvent.eventType = @eventType AND sysEvent.processedDate IS NULL AND
                          sysEvent.isDeleted = 0 AND
                        (
	                        SELECT COUNT(aa.id)
                          FROM AssessmentAction aa
	                        WHERE aa.id = @assessmentActionId
	                        AND aa.isDeleted = 0
	                        AND aa.status = 1
	                        AND aa.triggerType & @eventType = @eventType
	                        AND (
		                          aa.allUnits = 1
		                           OR
		                          pn.createdInUnitFk IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id)
		                          )
                        ) = 0
                    ORDER BY sysEvent.createdDate
                    OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY";

            List<SystemEventData> events = new List<SystemEventData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@assessmentActionId", DbType.Guid, AssessmentAction.ProgressNoteAssessmentActionId);
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid systemEventId = dataReader.GetGuid(0);
                            Guid patientId = dataReader.GetGuid(1);
                            // Reads only positions 0 and 1 and takes the event type from the
                            // argument, as in the patient variant.
                            events.Add(new SystemEventData(systemEventId, patientId, eventType));
                        }
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Returns unprocessed events of an assessment event type, paired with the actions of the
        /// assessment's type that they trigger. The event's data column holds the assessment
        /// (Series) id, and unit scope uses the unit the assessment was created in. Batch limit and
        /// aggregation work as in GetPatientSystemEventsToProcess; SourcePatientId is never set, so
        /// it stays null.
        /// </summary>
        public List<SystemEventData> GetAssessmentSystemEventsToProcess(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsAssessmentSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }
            // The inner TOP(@fetch) picks the oldest events whose assessment type and type version
            // are not deleted, before any action is matched. The outer filter keeps rows whose
            // active action overlaps @eventType bits and covers assessment.createdInUnitFk. Events
            // dropped by the outer filter have still used a batch slot, so fewer than batchSize
            // events can return while more remain.
            string query = @"SELECT aa.id as AssessmentActionId, SystemEventId, AssessmentId, PatientId, AssessmentTypeVersionId, SystemEventType
                    FROM (SELECT TOP (@fetch) sysEvent.id as SystemEventId, sysEvent.createdDate as CreatedDate, assessment.id as AssessmentId,
                                 patient.id as PatientId, assessment.createdInUnitFk as UnitId, atype.id as AssessmentTypeId, atv.id as AssessmentTypeVersionId,
                                 sysEvent.eventType as SystemEventType
                            FROM SystemEvent as sysEvent
                                 INNER JOIN Series assessment on assessment.id = sysEvent.data
                                 INNER JOIN AssessmentTypeVersion atv on atv.id = assessment.assessmentTypeVersionFk
                                 INNER JOIN AssessmentType aType on aType.id = atv.assessmentTypeFk
                                 INNER JOIN Patient patient on patient.id = assessment.patientFk
                            WHERE sysEvent.eventType = @eventType
                              AND sysEvent.processedDate IS NULL
                              AND sysEvent.isDeleted = 0
                              AND aType.isDeleted = 0
                              AND atv.isDeleted = 0
                            ORDER BY sysEvent.createdDate) sysEvent
                    INNER JOIN AssessmentAction aa on aa.assessmentTypeFk = sysEvent.AssessmentTypeId
                    WHERE aa.isDeleted = 0
                      AND aa.status = 1
                      AND aa.triggerType & @eventType <> 0
                      AND (aa.allUnits = 1 OR sysEvent.UnitId IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id))
                    ORDER BY sysEvent.CreatedDate";

            // One entry per (event, action) row, merged later by AggregateSystemEventData.
            var events = new List<FetchSystemEventMetaData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        int assessmentActionIdOrdinal = dataReader.GetOrdinal("AssessmentActionId");
                        int systemEventIdOrdinal = dataReader.GetOrdinal("SystemEventId");
                        int assessmentIdOrdinal = dataReader.GetOrdinal("AssessmentId");
                        int patientIdOrdinal = dataReader.GetOrdinal("PatientId");
                        int assessmentTypeVersionIdOrdinal = dataReader.GetOrdinal("AssessmentTypeVersionId");
                        int systemEventTypeOrdinal = dataReader.GetOrdinal("SystemEventType");
                        while (dataReader.Read())
                        {
                            Guid assessmentActionId = dataReader.GetGuid(assessmentActionIdOrdinal);
                            Guid systemEventId = dataReader.GetGuid(systemEventIdOrdinal);
                            Guid assessmentId = dataReader.GetGuid(assessmentIdOrdinal);
                            Guid patientId = dataReader.GetGuid(patientIdOrdinal);
                            Guid assessmentTypeVersionId = dataReader.GetGuid(assessmentTypeVersionIdOrdinal);
                            // Read from the row, but the WHERE clause pins it to the requested
                            // type.
                            var systemEventType = (SilhouetteSystemEvent)dataReader.GetInt32(systemEventTypeOrdinal);
                            var metaData = new FetchSystemEventMetaData
                            {
                                AssessmentId = assessmentId,
                                AssessmentTypeVersionId = assessmentTypeVersionId,
                                AssessmentActionId = assessmentActionId,
                                PatientId = patientId,
                                SystemEventId = systemEventId,
                                SystemEventType = systemEventType
                            };
                            events.Add(metaData);
                        }
                    }
                }
            }
            // Throws InvalidOperationException if rows of one event disagree on patient, type
            // version or assessment.
            return AggregateSystemEventData(events);
        }

        public IList<SystemEventData> GetAssessmentSystemEventIdsWithNoAssessmentActions(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsAssessmentSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }

            // createdDate is selected but never read. patient.id has no alias and is read by
            // position 1, so column order matters.
            string query = @"SELECT sysEvent.id as SystemEventId, patient.id, sysEvent.createdDate
                    FROM SystemEvent as sysEvent
                    INNER JOIN Series assessment on assessment.id = sysEvent.data
                    INNER JOIN AssessmentTypeVersion atv on atv.id = assessment.assessmentTypeVersionFk
                    INNER JOIN AssessmentType aType on aType.id = atv.assessmentTypeFk
                    INNER JOIN Patient patient on patient.id = assessment.patientFk
                    WHERE sysEvent.eventType = @eventType AND sysEvent.processedDate IS NULL AND sysEvent.isDeleted = 0 AND aType.isDeleted = 0 AND atv.isDeleted = 0
                    AND (
	                        SELECT COUNT(aa.id)
                          FROM AssessmentAction aa
	                        WHERE aa.assessmentTypeFk = aType.id
	                        AND aa.isDeleted = 0
	                        AND aa.status = 1
	                        AND aa.triggerType & @eventType = @eventType
	                        AND (
		                          aa.allUnits = 1
		                           OR
		                          assessment.createdInUnitFk IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id)
		                          )
                        ) = 0
                    ORDER BY sysEvent.createdDate
                    OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY";
            List<SystemEventData> events = new List<SystemEventData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid systemEventId = dataReader.GetGuid(0);
                            Guid patientId = dataReader.GetGuid(1);
                            // Uses the argument's event type, which the WHERE clause guarantees
                            // matches the row.
                            events.Add(new SystemEventData(systemEventId, patientId, eventType));
                        }
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Deletes up to batchSize of the oldest SystemEvent rows created at or before
        /// minimumAgeInDays days before SystemTime.UtcNow(), and returns how many were deleted.
        /// Rows are chosen by creation date only; processedDate and isDeleted are not consulted. A
        /// result equal to batchSize means more qualifying rows may remain, while a smaller result
        /// means none were left when the delete ran.
        /// </summary>
        public int PurgeSystemEvents(int minimumAgeInDays, int batchSize)
        {
            // Zero is allowed: it puts the cutoff at the current time.
            if (minimumAgeInDays < 0)
            {
                throw new ArgumentException("The minimum age in days cannot be less than zero.");
            }
            // A non-positive batch is rejected before any SQL runs; TOP(0) would delete nothing
            // and always report zero.
            if (batchSize <= 0)
            {
                throw new ArgumentException("The batch size must be greater than zero.");
            }
            DateTime utcNow = SystemTime.UtcNow();
            // Example: minimumAgeInDays 30 moves the cutoff back 30 days from SystemTime.UtcNow().
            // With 0, every row created up to now qualifies.
            DateTime minimumAge = utcNow.AddDays(-minimumAgeInDays);

            // The leading semicolon ends any preceding statement, which T-SQL requires before
            // WITH. Deleting from the CTE removes the underlying SystemEvent rows chosen by TOP
            // with ORDER BY, so the oldest go first. DELETE TOP on its own does not accept an
            // ORDER BY.
            string query = ";WITH CTE AS\r\n                    (\r\n\t                    SELECT TOP (@batchSize) *\r\n\t                    FROM SystemEvent\r\n\t                    WHERE createdDate <= @minimumAge\r\n\t                    ORDER BY CreatedDate\r\n                    )\r\n                    DELETE FROM CTE";
            
            int rowsAffected;
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var deleteCommand = connectionWrapper.Connection.CreateCommand())
                {
                    deleteCommand.AddParameterWithValue("@batchSize", DbType.Int32, batchSize);
                    deleteCommand.AddParameterWithValue("@minimumAge", DbType.DateTime, minimumAge);
                    deleteCommand.CommandText = query;
                    // ExecuteNonQuery returns the number of rows the DELETE removed, which becomes
                    // the method's result.
                    rowsAffected = deleteCommand.ExecuteNonQuery();
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Order events are read through SystemEvent.SelectNonProcessedByEventType(eventType,
        /// batchSize) instead of SQL written here. Each event's XML payload is deserialized into
        /// its type-specific class and converted into a SystemEventData carrying order and patient
        /// details plus the event id.
        /// </summary>
        public List<SystemEventData> GetOrderSystemEventsToProcess(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsOrderSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }
            var aggregatedEvents = new List<SystemEventData>();
            IList<SystemEvent> eventsToProcess = SystemEvent.SelectNonProcessedByEventType(eventType, batchSize);
            foreach (SystemEvent eventToProcess in eventsToProcess)
            {
                // Switches on the stored event's own type rather than the argument. A type outside
                // these three cases matches no branch and is left out, so the result can be
                // shorter than the fetched list.
                switch (eventToProcess.SilhouetteSystemEvent)
                {
                    case SilhouetteSystemEvent.OrderLinked:
                        // Linked and unlinked events both carry order, assessment and patient ids
                        // and use the same SystemEventData constructor.
                        var orderLinkedEvent = eventToProcess.Data.DeserializeFromXml<OrderLinkedEvent>();
                        aggregatedEvents.Add(new SystemEventData(orderLinkedEvent.OrderId, orderLinkedEvent.AssessmentId, orderLinkedEvent.PatientId, eventToProcess.SilhouetteSystemEvent, eventToProcess.Id));
                        break;
                    case SilhouetteSystemEvent.OrderUnlinked:
                        var orderUnlinkedEvent = eventToProcess.Data.DeserializeFromXml<OrderUnlinkedEvent>();
                        aggregatedEvents.Add(new SystemEventData(orderUnlinkedEvent.OrderId, orderUnlinkedEvent.AssessmentId, orderUnlinkedEvent.PatientId, eventToProcess.SilhouetteSystemEvent, eventToProcess.Id));
                        break;
                    case SilhouetteSystemEvent.OrderStatusChanged:
                        var orderStatusChangedEvent = eventToProcess.Data.DeserializeFromXml<OrderStatusChangedEvent>();
                        // A status change carries the order status and the list of linked
                        // assessment ids instead of a single assessment id.
                        aggregatedEvents.Add(new SystemEventData(orderStatusChangedEvent.OrderId, orderStatusChangedEvent.PatientId, orderStatusChangedEvent.OrderStatus, orderStatusChangedEvent.LinkedAssessmentIds, eventToProcess.SilhouetteSystemEvent, eventToProcess.Id));
                        break;
                }
            }
            return aggregatedEvents;
        }

        /// <summary>
        /// Wound events: the data column holds a patient id, and no action filter is applied. Every
        /// unprocessed, non-deleted event of the type whose data matches a patient row is returned,
        /// oldest first, at most batchSize.
        /// </summary>
        public List<SystemEventData> GetWoundSystemEvents(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsWoundSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }

            // createdDate is selected but never read. Rows whose data does not match a patient id
            // are dropped by the inner join.
            string query = @"SELECT sysEvent.id as SystemEventId, patient.id, sysEvent.createdDate
                    FROM SystemEvent as sysEvent
                    INNER JOIN Patient patient on patient.id = sysEvent.data
                    WHERE sysEvent.eventType = @eventType AND sysEvent.processedDate IS NULL AND sysEvent.isDeleted = 0
                    ORDER BY sysEvent.createdDate
                    OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY";
            var events = new List<SystemEventData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid systemEventId = dataReader.GetGuid(0);
                            Guid patientId = dataReader.GetGuid(1);
                            events.Add(new SystemEventData(systemEventId, patientId, eventType));
                        }
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Folds rows of one event and one action into one SystemEventData per event. GroupBy
        /// orders groups by each event's first row, which preserves the SQL's creation-date order.
        /// The first row supplies every field other than the action ids. Example: rows (E1,A1),
        /// (E1,A2), (E2,A3) become E1 with [A1, A2] and E2 with [A3].
        /// </summary>
        private static List<SystemEventData> AggregateSystemEventData(List<FetchSystemEventMetaData> events)
        {
            var systemEventData = new List<SystemEventData>();
            // Null or empty input returns a new empty list, never null.
            if (events == null || !events.Any())
            {
                return systemEventData;
            }
            foreach (IGrouping<Guid, FetchSystemEventMetaData> systemEvents in events.GroupBy(metaData => metaData.SystemEventId))
            {
                Guid systemEventId = systemEvents.Key;
                FetchSystemEventMetaData metaData = systemEvents.First();
                // Patient, type version and assessment must agree across a group. SystemEventType
                // and SourcePatientId are not compared; the first row's values are used.
                if (systemEvents.Any(eventMetaData => eventMetaData.PatientId != metaData.PatientId) || systemEvents.Any(eventMetaData => eventMetaData.AssessmentTypeVersionId != metaData.AssessmentTypeVersionId) || systemEvents.Any(eventMetaData => eventMetaData.AssessmentId != metaData.AssessmentId))
                {
                    throw new System.InvalidOperationException(String.Format("Mismatched System Event meta data detected. System event id: {0}", systemEventId));
                }
                // Action ids are kept in row order and not deduplicated, so an event whose rows
                // repeat an action lists that action more than once.
                var matchingAssessmentActions = systemEvents.Select(eventMetaData => eventMetaData.AssessmentActionId).ToList();
                var systemEvent = new SystemEventData(matchingAssessmentActions, systemEventId, metaData.AssessmentId, metaData.PatientId, metaData.AssessmentTypeVersionId, metaData.SystemEventType, metaData.SourcePatientId);
                systemEventData.Add(systemEvent);
            }
            return systemEventData;
        }

        /// <summary>
        /// Progress note events: objectId is a revision, joined to its note and patient, and the
        /// unit comes from the note's createdInUnitFk. Instead of joining actions by assessment
        /// type, the action is pinned to AssessmentAction.ProgressNoteAssessmentActionId, and only
        /// for ProgressNoteSigned events.
        /// </summary>
        public List<SystemEventData> GetProgressNoteSystemEventsToProcess(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsProgressNoteSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }
            // The CASE yields the action id, formatted into the SQL as a quoted string, only when
            // the event type equals ProgressNoteSigned. For any other type it is NULL, the outer
            // join on aa.id finds nothing, and an empty list results. The inner TOP(@fetch) skips
            // deleted revisions and notes before actions are matched, so events lost to the outer
            // filter still use batch slots.
            string query = String.Format(@"SELECT aa.id as AssessmentActionId, SystemEventId, PatientId, ProgressNoteRevisionId, SystemEventType
              FROM (SELECT TOP (@fetch) sysEvent.id as SystemEventId, sysEvent.createdDate as CreatedDate,
                           patient.id as PatientId, pn.createdInUnitFk as UnitId, pn.id as ProgressNoteId, pnr.id as ProgressNoteRevisionId,
                           sysEvent.eventType as SystemEventType,
                           CASE when sysEvent.eventType = {0} THEN '{1}' ELSE null END as SystemEventAssessmentActionId
                    FROM SystemEvent as sysEvent
                         INNER JOIN ProgressNoteRevision pnr on pnr.id = sysEvent.objectId
                         INNER JOIN ProgressNote pn on pn.id = pnr.progressNoteFk
                         INNER JOIN Patient patient on patient.id = pn.patientFk
                    WHERE sysEvent.eventType = @eventType
                      AND sysEvent.processedDate IS NULL
                      AND sysEvent.isDeleted = 0
                      AND pnr.isDeleted = 0
                      AND pn.isDeleted = 0
                    ORDER BY sysEvent.createdDate) sysEvent
              INNER JOIN AssessmentAction aa on aa.id = sysEvent.SystemEventAssessmentActionId
              WHERE aa.isDeleted = 0
                AND aa.status = 1
                AND aa.triggerType & @eventType <> 0
                AND (aa.allUnits = 1 OR sysEvent.UnitId IN (SELECT unitFk FROM AssessmentActionUnit WHERE isDeleted = 0 AND assessmentActionFk = aa.id))
              ORDER BY sysEvent.CreatedDate", (int)SilhouetteSystemEvent.ProgressNoteSigned, AssessmentAction.ProgressNoteAssessmentActionId);
            // One entry per event and matched action row.
            var events = new List<ProgressNoteMetaData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        // Ordinals are resolved once by alias, so column order in the SELECT does
                        // not matter here.
                        int assessmentActionIdOrdinal = dataReader.GetOrdinal("AssessmentActionId");
                        int systemEventIdOrdinal = dataReader.GetOrdinal("SystemEventId");
                        int patientIdOrdinal = dataReader.GetOrdinal("PatientId");
                        int progressNoteRevisionIdOrdinal = dataReader.GetOrdinal("ProgressNoteRevisionId");
                        int systemEventTypeOrdinal = dataReader.GetOrdinal("SystemEventType");
                        while (dataReader.Read())
                        {
                            var eventMetaData = new ProgressNoteMetaData
                                                    {
                                                        AssessmentActionId = dataReader.GetGuid(assessmentActionIdOrdinal),
                                                        PatientId = dataReader.GetGuid(patientIdOrdinal),
                                                        SystemEventId = dataReader.GetGuid(systemEventIdOrdinal),
                                                        ProgressNoteRevisionId = dataReader.GetGuid(progressNoteRevisionIdOrdinal),
                                                        SystemEventType = (SilhouetteSystemEvent)dataReader.GetInt32(systemEventTypeOrdinal),
                                                    };

                            events.Add(eventMetaData);
                        }
                    }
                }
            }

            //construct system event data for each group
            var systemEventData = new List<SystemEventData>();
            // Same folding as AggregateSystemEventData, but the rows of one event are compared on
            // patient and progress note revision, since there is no assessment data.
            IEnumerable<IGrouping<Guid, ProgressNoteMetaData>> eventGroups = events.GroupBy(e => e.SystemEventId);
            foreach (var eventGroup in eventGroups)
            {
                Guid eventId = eventGroup.Key;
                
                //patient id and progress note revision id for a single system event should match
                ProgressNoteMetaData metaData = eventGroup.First();
                if (eventGroup.Any(eventMetaData => eventMetaData.PatientId != metaData.PatientId) ||
                    eventGroup.Any(eventMetaData => eventMetaData.ProgressNoteRevisionId != metaData.ProgressNoteRevisionId))
                {
                    // Thrown when rows of one event carry different patients or revisions; nothing
                    // is returned for the batch.
                    throw new InvalidOperationException(String.Format("Mismatched System Event meta data detected. System event id: {0}", eventId));
                }

                var matchingAssessmentActions = eventGroup.Select(eventMetaData => eventMetaData.AssessmentActionId).ToList();
                // This constructor takes the revision id in place of assessment and type version
                // ids; the first row's event type is used.
                var systemEvent = new SystemEventData(matchingAssessmentActions, eventId, metaData.PatientId, metaData.ProgressNoteRevisionId, metaData.SystemEventType);
                systemEventData.Add(systemEvent);
            }
            return systemEventData;
        }

        /// <summary>
        /// Message events: objectId is a message row, and the patient comes from its patientFk. No
        /// action filter is applied; results are unprocessed, non-deleted events, oldest first, at
        /// most batchSize.
        /// </summary>
        public List<SystemEventData> GetMessageSystemEvents(SilhouetteSystemEvent eventType, int batchSize)
        {
            if (!eventType.IsMessageSystemEventType())
            {
                throw new ArgumentException(String.Format("Event type {0} is not supported.", eventType));
            }

            string query = @"SELECT sysEvent.id as SystemEventId, message.patientFk as PatientId, sysEvent.createdDate
                    FROM dbo.SystemEvent as sysEvent
                    INNER JOIN dbo.Message message on message.id = sysEvent.objectId
                    WHERE sysEvent.eventType = @eventType AND sysEvent.processedDate IS NULL AND sysEvent.isDeleted = 0
                    ORDER BY sysEvent.createdDate
                    OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY";
            var events = new List<SystemEventData>();
            using (ConnectionWrapper connectionWrapper = Database.Instance.GetConnection())
            {
                using (var selectCommand = connectionWrapper.Connection.CreateCommand())
                {
                    selectCommand.AddParameterWithValue("@eventType", DbType.Int32, (int)eventType);
                    selectCommand.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
                    selectCommand.CommandText = query;
                    using (SqlDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid systemEventId = dataReader.GetGuid(0);
                            // GetGuid does not accept DBNull, so a message row with a null
                            // patientFk makes this read throw.
                            Guid patientId = dataReader.GetGuid(1);
                            events.Add(new SystemEventData(systemEventId, patientId, eventType));
                        }
                    }
                }
            }
            return events;
        }

        #region Private Types

        /// <summary>
        /// One row of the patient or assessment to-process queries: an event paired with one
        /// matching action. AssessmentId is Guid.Empty for patient rows, and SourcePatientId is
        /// null for assessment rows.
        /// </summary>
        private class FetchSystemEventMetaData
        {
            #region Properties
            internal Guid AssessmentActionId { get; set; }

            internal Guid SystemEventId { get; set; }

            internal Guid AssessmentId { get; set; }

            internal Guid PatientId { get; set; }

            internal Guid AssessmentTypeVersionId { get; set; }

            internal SilhouetteSystemEvent SystemEventType { get; set; }

            internal Guid? SourcePatientId { get; set; } 
            #endregion
        }

        /// <summary>
        /// One row of the progress note to-process query: an event, its revision and patient, and
        /// one matched action.
        /// </summary>
        private class ProgressNoteMetaData
        {
            #region Properties
            public Guid AssessmentActionId { get; set; }

            public Guid SystemEventId { get; set; }

            public Guid PatientId { get; set; }

            public Guid ProgressNoteRevisionId { get; set; }

            public SilhouetteSystemEvent SystemEventType { get; set; }

            #endregion
        }

        #endregion
    }
}
