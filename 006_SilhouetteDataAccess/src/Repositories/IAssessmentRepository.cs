/*
 * Reads and changes assessments, held as Series objects, and the assessment types and versions
 * that define them. Queries go by id, order, wound, patient or unit, returned as plain lists,
 * offset pages or cursor pages with an optional timeline filter. Type-version queries split into
 * active, latest published, draft and patient-note sets. The three changing calls, Delete, Move
 * and ChangeDate, are asynchronous and each takes an audit log action id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAssessmentRepository
    {
        Task Delete(Guid assessmentId, Guid auditLogActionId);

        /// <summary>
        /// Two overloads: one takes the typed AssessmentTypeVersionId, the other a raw Guid.
        /// </summary>
        AssessmentTypeVersion GetAssessmentTypeVersion(AssessmentTypeVersionId assessmentTypeVersionId);

        AssessmentTypeVersion GetAssessmentTypeVersion(Guid assessmentTypeVersionId);

        AssessmentType GetAssessmentType(Guid assessmentTypeId, bool includeDeleted = false);

        Series Get(Guid assessmentId, bool includeDeleted = false);

        IList<Series> GetByOrder(Guid orderId);

        /// <summary>
        /// Offset/fetch paging over assessments that can be linked to the given order.
        /// </summary>
        PaginatedDataset<Series> GetLinkableToOrder(Guid orderId, int offset, int fetch);

        IReadOnlyList<AssessmentTypeVersion> GetActiveAssessmentTypeVersions();

        IReadOnlyList<AssessmentTypeVersion> GetLatestPublishedAssessmentTypeVersions();

        IReadOnlyList<AssessmentTypeVersion> GetDraftAssessmentTypeVersions();

        AssessmentTypeVersion GetActiveAssessmentTypeVersion(Guid assessmentTypeId);

        AssessmentTypeVersion GetDraftAssessmentTypeVersion(Guid assessmentTypeId);

        IList<Series> GetByWound(Guid woundId);

        (int total, int current) GetAssessmentCount(Guid patientId, Guid? woundId = null);

        bool ExistsInUnit(Guid unitId);

        /// <summary>
        /// Cursor request and filter both default to null, so a wound id alone is enough; it
        /// differs from the list-returning GetByWound in its paged return type.
        /// </summary>
        CursorPaginatedDataset<Series> GetByWound(
            Guid woundId,
            CursorPagedRequest<AssessmentCursor> cursorPagedRequest = null,
            TimelineFilter timelineFilter = null);

        /// <summary>
        /// The destination wound id is nullable, so a move may name a patient without a wound.
        /// </summary>
        Task<Series> Move(Guid assessmentId, Guid destinationPatientId, Guid? destinationWoundId, Guid auditLogActionId);

        Task<Series> ChangeDate(Guid assessmentId, ZonedDateTime newDateTime, Guid auditLogActionId);

        List<AssessmentType> GetActiveAssessmentTypesByName(string assessmentTypeName);

        /// <summary>
        /// woundId is nullable, so the query can run for a patient alone.
        /// </summary>
        IReadOnlyList<AttributeTypeAssessment> GetPersistentAttributeTypesAssessmentIds(
            Guid assessmentTypeVersionId,
            Guid patientId,
            Guid? woundId);

        WoundAttribute GetWoundAttributeBySeriesAndAttributeType(Guid seriesId, Guid attributeTypeId);

        IReadOnlyList<Series> GetByIds(IReadOnlyCollection<Guid> assessmentIds);

        IList<WoundAttribute> GetWoundAttributesBySeriesId(Guid seriesId);
        IList<Series> GetAssessmentsForPatient(Guid patientId);

        /// <summary>
        /// Unlike the wound variant, the cursor request has no default here, and
        /// includeWoundAssessments must be given.
        /// </summary>
        CursorPaginatedDataset<Series> GetByPatient(
            Guid patientId,
            CursorPagedRequest<AssessmentCursor> cursorPagedRequest,
            bool includeWoundAssessments,
            TimelineFilter timelineFilter = null);
        DomainObjectStatus GetObjectStatus(Guid id);
        IList<AttributeSetAssessmentTypeVersion> GetAttributeSetAssessmentTypesByAssessmentTypeVersion(Guid assessmentTypeVersionId);
        IList<AssessmentTypeVersion> GetAssessmentTypeVersionsByAttributeSet(Guid attributeSetId);

        IReadOnlyList<AssessmentTypeVersion> GetActivePatientNoteAssessmentTypeVersions();

        IReadOnlyList<AssessmentTypeVersion> GetCurrentOrActivePatientNoteAssessmentTypeVersions(Guid patientId);

        IReadOnlyList<AssessmentTypeVersion> GetAssessmentTypeVersions(Guid assessmentTypeId);

        IReadOnlyList<AssessmentTypeVersion> GetAssessmentTypeVersionsByReportTemplate(Guid reportTemplateId);

        IReadOnlyList<AssessmentType> GetAssessmentTypes();

        AssessmentSignature GetAssessmentSignature(Guid assessmentId);
    }
}
