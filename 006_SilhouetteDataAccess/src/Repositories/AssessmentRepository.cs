/*
 * Gives callers one entry point for reading and changing assessments (Series objects) and their
 * assessment types, type versions, signatures, wound attributes and attribute set links. Most
 * reads pass straight to static loaders on the domain classes. Delete, Move and ChangeDate call
 * stored procedures through the shared Database.Instance, and Move and ChangeDate then reload the
 * assessment so callers get its new state. The two cursor-paged reads fetch one extra row to
 * detect a further page, while the offset-paged read counts first. Persistent attribute lookup
 * builds its own SQL and reads the rows synchronously.
 */
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace Silhouette.DataAccess.Repositories
{
    public class AssessmentRepository : IAssessmentRepository
    {
        /// <summary>
        /// Loads the assessment with deleted ones included, so an unknown id can be told apart from
        /// an already deleted one. An unknown id throws ArgumentException. An already deleted
        /// assessment returns without touching the database, so repeating a delete does nothing.
        /// Otherwise the stored procedure runs with a 120-second timeout and carries the audit log
        /// action id.
        /// </summary>
        public async Task Delete(Guid assessmentId, Guid auditLogActionId)
        {
            var assessment = Get(assessmentId, true);
            if (assessment == null)
            {
                throw new ArgumentException($"Unknown assessment id '{assessmentId}'");
            }

            if (assessment.IsDeleted)
            {
                return;
            }

            using (var sqlCommand = new SqlCommand())
            {
                sqlCommand.CommandText = "sp_deleteAssessment";
                sqlCommand.CommandTimeout = 120;

                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                sqlCommand.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                await Database.Instance.ExecuteNonQueryAsync(sqlCommand);
            }
        }

        public AssessmentTypeVersion GetAssessmentTypeVersion(AssessmentTypeVersionId assessmentTypeVersionId) => AssessmentTypeVersion.Load(assessmentTypeVersionId, false);
        public AssessmentTypeVersion GetAssessmentTypeVersion(Guid assessmentTypeVersionId) => AssessmentTypeVersion.Load(assessmentTypeVersionId);

        public AssessmentType GetAssessmentType(Guid assessmentTypeId, bool includeDeleted = false) => AssessmentType.Load(assessmentTypeId, includeDeleted);
        public IReadOnlyList<AssessmentType> GetAssessmentTypes() => AssessmentType.SelectAll(false);
        public AssessmentSignature GetAssessmentSignature(Guid assessmentId) => AssessmentSignature.LoadByAssessment(assessmentId);

        public IReadOnlyList<AssessmentTypeVersion> GetActiveAssessmentTypeVersions() => AssessmentTypeVersion.GetAllActive();
        public IReadOnlyList<AssessmentTypeVersion> GetLatestPublishedAssessmentTypeVersions() => AssessmentTypeVersion.GetLatestPublishedAssessmentTypeVersions();
        public IReadOnlyList<AssessmentTypeVersion> GetDraftAssessmentTypeVersions() => AssessmentTypeVersion.GetAllDraft();

        /// <summary>
        /// Keeps only the active versions of patient-note types and orders them by OrderIndex,
        /// returning a new list.
        /// </summary>
        public IReadOnlyList<AssessmentTypeVersion> GetActivePatientNoteAssessmentTypeVersions()
        {
            var atvs = GetActiveAssessmentTypeVersions();
            return atvs
                .Where(assessmentTypeVersion => assessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.PatientNotes)
                .OrderBy(assessmentTypeVersion => assessmentTypeVersion.OrderIndex)
                .ToList();
        }

        /// <summary>
        /// The result holds one version for each active patient-note type the patient has no note
        /// for, plus one for each note of an active type, using the note's own version. Example:
        /// active versions are A-v2 and B-v5, and the patient has notes on A at v1 and on type C. C
        /// is dropped as inactive, B contributes v5 and A's note contributes v1, so the note keeps
        /// the version it was written with.
        /// </summary>
        public IReadOnlyList<AssessmentTypeVersion> GetCurrentOrActivePatientNoteAssessmentTypeVersions(Guid patientId)
        {
            var activeVersions = GetActivePatientNoteAssessmentTypeVersions();

            var activeAssessmentTypeIds = activeVersions.Select(atv => atv.AssessmentTypeId).ToList();
            var currentPatientNotes = PatientNote.SelectByPatient(patientId);
            currentPatientNotes = currentPatientNotes.Where(pn => activeAssessmentTypeIds.Contains(pn.AssessmentTypeId)).ToList();

            // When no notes remain, All is true for every version, so every active version is
            // kept.
            var assessments = activeVersions.Where(assessmentVersion => currentPatientNotes.All(patientNote => patientNote.AssessmentTypeId != assessmentVersion.AssessmentTypeId));

            var currentOrActiveAssessmentTypeVersions = new List<AssessmentTypeVersion>(assessments);
            foreach (var patientNote in currentPatientNotes)
            {
                // Reuses the already loaded active version when the note is on it; otherwise the
                // note's own version is loaded by id.
                var activeAssessmentTypeVersion = activeVersions.FirstOrDefault(assessmentVersion => assessmentVersion.Id == patientNote.AssessmentTypeVersionId);
                currentOrActiveAssessmentTypeVersions.Add(activeAssessmentTypeVersion ?? GetAssessmentTypeVersion(patientNote.AssessmentTypeVersionId));
            }

            return currentOrActiveAssessmentTypeVersions.OrderBy(atv => atv.OrderIndex).ToList();
        }

        public IReadOnlyList<AssessmentTypeVersion> GetAssessmentTypeVersions(Guid assessmentTypeId) => AssessmentTypeVersion.GetByAssessmentType(assessmentTypeId);
        public IReadOnlyList<AssessmentTypeVersion> GetAssessmentTypeVersionsByReportTemplate(Guid reportTemplateId) => AssessmentTypeVersion.GetByReportTemplate(reportTemplateId);
        public AssessmentTypeVersion GetActiveAssessmentTypeVersion(Guid assessmentTypeId) => AssessmentTypeVersion.GetActive(assessmentTypeId);
        public AssessmentTypeVersion GetDraftAssessmentTypeVersion(Guid assessmentTypeId) => AssessmentTypeVersion.GetDraft(assessmentTypeId);

        public IList<Series> GetByWound(Guid woundId)
        {
            return Series.SelectByWound(woundId);
        }

        /// <summary>
        /// Example: a Limit of 20 fetches up to 21 rows. If 21 rows come back, hasNext is true and
        /// only the first 20 are returned; 20 or fewer rows means this is the last page.
        /// </summary>
        public CursorPaginatedDataset<Series> GetByWound(Guid woundId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, TimelineFilter timelineFilter)
        {
            var pageSize = cursorPagedRequest.Limit.Value;

            //The query selects pageSize + 1 to determine if there is a next page without doing a count
            List<Series> data = Series.SelectByWound(woundId, cursorPagedRequest, pageSize + 1, timelineFilter);
            var hasNext = data.Count > pageSize;
            return new CursorPaginatedDataset<Series>(data.Take(pageSize).ToList(), hasNext);
        }

        /// <summary>
        /// includeDeleted defaults to false; Delete passes true so it can recognise assessments
        /// that are already deleted.
        /// </summary>
        public Series Get(Guid assessmentId, bool includeDeleted = false)
        {
            return Series.Load(assessmentId, includeDeleted);
        }

        public IList<Series> GetByOrder(Guid orderId)
        {
            return Series.SelectByOrder(orderId);
        }

        /// <summary>
        /// Counts first so the caller gets the total for offset paging; a zero count returns an
        /// empty page without running the select. offset and fetch are passed through unchanged.
        /// </summary>
        public PaginatedDataset<Series> GetLinkableToOrder(Guid orderId, int offset, int fetch)
        {
            var count = Series.CountLinkableToOrder(orderId);

            if(count == 0)
            {
                return new PaginatedDataset<Series>(new List<Series>(), count);
            }
            
            var assessments = Series.SelectLinkableToOrder(orderId, offset, fetch);

            return new PaginatedDataset<Series>(assessments, count);
        }

        /// <summary>
        /// Runs the move procedure with a 120-second timeout, then reloads the assessment with
        /// deleted ones excluded, so the returned object reflects its patient and wound after the
        /// move.
        /// </summary>
        public async Task<Series> Move(Guid assessmentId, Guid destinationPatientId, Guid? destinationWoundId, Guid auditLogActionId)
        {
            using (var sqlCommand = new SqlCommand())
            {
                sqlCommand.CommandText = "sp_moveAssessment";
                sqlCommand.CommandTimeout = 120;

                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                sqlCommand.AddParameterWithValue("@destinationPatientId", DbType.Guid, destinationPatientId);
                sqlCommand.AddParameterWithValue("@destinationWoundId", DbType.Guid, destinationWoundId);
                sqlCommand.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                await Database.Instance.ExecuteNonQueryAsync(sqlCommand);
                return Get(assessmentId, false);
            }
        }

        /// <summary>
        /// Sends the instant as a DateTimeOffset and the zone id as a separate string, because a
        /// DateTimeOffset keeps only the offset and not the time zone. The assessment is then
        /// reloaded so the returned object carries its new date.
        /// </summary>
        public async Task<Series> ChangeDate(Guid assessmentId, NodaTime.ZonedDateTime newDateTime, Guid auditLogActionId)
        {
            using (var sqlCommand = new SqlCommand())
            {
                sqlCommand.CommandText = "sp_changeAssessmentDate";
                sqlCommand.CommandTimeout = 120;

                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                sqlCommand.AddParameterWithValue("@date", DbType.DateTimeOffset, newDateTime.ToDateTimeOffset());
                sqlCommand.AddParameterWithValue("@timeZoneId", DbType.String, newDateTime.Zone.Id);
                sqlCommand.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                await Database.Instance.ExecuteNonQueryAsync(sqlCommand);
                return Get(assessmentId, false);
            }
        }

        /// <summary>
        /// Empty and whitespace-only names also throw ArgumentNullException, not only null.
        /// </summary>
        public List<AssessmentType> GetActiveAssessmentTypesByName(string assessmentTypeName)
        {
            // Arguments
            if (string.IsNullOrWhiteSpace(assessmentTypeName))
            {
                throw new ArgumentNullException(nameof(assessmentTypeName));
            }

            // Work
            return AssessmentType.SelectActiveByName(assessmentTypeName);
        }

        /// <summary>
        /// Takes each persistent attribute type in the attribute sets of the given assessment type
        /// version. For each one it finds the most recent non-deleted assessment of the patient
        /// (and of the wound, when one is given) whose own type version contains an attribute type
        /// with the same key. Types with no such assessment are dropped by the outer filter, and
        /// each remaining key is paired with that assessment's id.
        /// </summary>
        public IReadOnlyList<AttributeTypeAssessment> GetPersistentAttributeTypesAssessmentIds(Guid assessmentTypeVersionId, Guid patientId, Guid? woundId)
        {
            var result = new List<AttributeTypeAssessment>();
            // The wound condition is spliced in only when woundId has a value; without it, the
            // patient's assessments on any wound or on none qualify. Recency is decided by series
            // date, newest first, and top 1 keeps a single assessment.
            var sql =
                @"select AttributeTypeKey, AssessmentId
                  from (select attr.attributeTypeKey as AttributeTypeKey,
                        (
                           select top 1 s.id
                             from series s
                            inner join AttributeSetAssessmentTypeVersion aSetToAtv2 on aSetToAtv2.assessmentTypeVersionFk = s.assessmentTypeVersionFk AND aSetToAtv2.isDeleted = 0
                            inner join AttributeSet aSet2 on aSet2.id = aSetToAtv2.attributeSetFk AND aSet2.isDeleted = 0
                            inner join AttributeType attr2 on attr2.attributeSetFk = aset2.id
                            where s.isDeleted = 0
                                  and attr2.attributeTypeKey = attr.attributeTypeKey
	                                and s.patientFk = @patientId
                            " + (woundId.HasValue ? " and s.woundFk = @woundId " : string.Empty) + 
                            @"
                            order by s.date desc
                        ) as AssessmentId
                    from AssessmentType asmType
                    inner join AssessmentTypeVersion atv on atv.assessmentTypeFk = asmType.id and atv.isDeleted = 0
                    inner join AttributeSetAssessmentTypeVersion aSetToAtvType1 on aSetToAtvType1.assessmentTypeVersionFk = atv.id and aSetToAtvType1.isDeleted = 0
                    inner join AttributeSet aSet on aSet.id = aSetToAtvType1.attributeSetFk and aSet.isDeleted = 0
                    inner join AttributeType attr on attr.attributeSetFk = aSet.id and attr.isDeleted = 0
                    where atv.id = @assessmentTypeVersionId
                          and attr.isPersistent = 1
                          and asmType.isDeleted = 0) d
                where d.AssessmentId is not null";
            
            
            
            // Runs synchronously on a connection obtained from Database.Instance; the using blocks
            // dispose the connection, the command and the reader.
            using (var conn = Database.Instance.GetConnection())
            {
                using (var sqlCmd = conn.Connection.CreateCommand())
                {
                    sqlCmd.AddParameterWithValue("@assessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);
                    sqlCmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                    sqlCmd.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                    sqlCmd.CommandText = sql;
                    using (var reader = sqlCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is the attribute type key and column 1 the assessment id,
                            // matching the order of the outer select.
                            var attrKey = reader.GetGuid(0);
                            var assessmentId = reader.GetGuid(1);
                            result.Add(new AttributeTypeAssessment { AttributeTypeKey = attrKey, AssessmentId = assessmentId });
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Resolves the matching row first, then loads the domain object from it.
        /// </summary>
        public WoundAttribute GetWoundAttributeBySeriesAndAttributeType(Guid seriesId, Guid attributeTypeId) => WoundAttribute.Load(WoundAttribute.SelectBySeriesAndAttributeType(seriesId, attributeTypeId));
        public IReadOnlyList<Series> GetByIds(IReadOnlyCollection<Guid> assessmentIds) => Series.SelectByIds(assessmentIds);
        public IList<WoundAttribute> GetWoundAttributesBySeriesId(Guid seriesId) => WoundAttribute.SelectBySeries(seriesId);
        public IList<Series> GetAssessmentsForPatient(Guid patientId) => Series.SelectByPatient(patientId);
        public (int, int) GetAssessmentCount(Guid patientId, Guid? woundId) => Series.CountAssessments(patientId, woundId);
        public bool ExistsInUnit(Guid unitId) => Series.ExistsInUnit(unitId);

        /// <summary>
        /// Uses the same one-extra-row paging as GetByWound over the patient's assessments, passing
        /// the wound-assessment flag and the optional timeline filter through to the query.
        /// </summary>
        public CursorPaginatedDataset<Series> GetByPatient(Guid patientId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, bool includeWoundAssessments, TimelineFilter timelineFilter = null)
        {
            var pageSize = cursorPagedRequest.Limit.Value;

            //The query selects pageSize + 1 to determine if there is a next page without doing a count
            List<Series> data = Series.SelectPatientAssessments(patientId, cursorPagedRequest, pageSize + 1, includeWoundAssessments, timelineFilter);
            var hasNext = data.Count > pageSize;
            return new CursorPaginatedDataset<Series>(data.Take(pageSize).ToList(), hasNext);
        }

        /// <summary>
        /// Reads the status through the Series table accessor on Database.Instance rather than
        /// through a domain loader.
        /// </summary>
        public DomainObjectStatus GetObjectStatus(Guid id) => Database.Instance.Series.GetObjectStatus(id);

        /// <summary>
        /// Turns each link row selected for the version into a domain object through
        /// AttributeSetAssessmentTypeVersion.Load.
        /// </summary>
        public IList<AttributeSetAssessmentTypeVersion> GetAttributeSetAssessmentTypesByAssessmentTypeVersion(Guid assessmentTypeVersionId) =>
            Database.Instance.AttributeSetAssessmentTypeVersion.SelectByAssessmentTypeVersion(assessmentTypeVersionId, false)
                .Select(AttributeSetAssessmentTypeVersion.Load).ToList();

        /// <summary>
        /// Maps each link row for the attribute set to its assessment type version key and loads
        /// that version, giving one entry per link row.
        /// </summary>
        public IList<AssessmentTypeVersion> GetAssessmentTypeVersionsByAttributeSet(Guid attributeSetId) =>
            Database.Instance.AttributeSetAssessmentTypeVersion.SelectByAttributeSet(attributeSetId, false)
                .Select(a => a.assessmentTypeVersionFk).Select(AssessmentTypeVersion.Load).ToList();
    }
}
