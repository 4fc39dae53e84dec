/*
 * Reads assessments by id, patient, wound or order, and saves, deletes, moves and re-dates them.
 * It also handles single and bulk signing, and serves persistent notes, wound attributes and
 * counts. Patient and wound listings are cursor-paged with an optional timeline filter, while the
 * order and wound-assessment listings return plain arrays.
 */
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Silhouette.Api.Assessment;

public interface IAssessmentService
{
    /// <summary>
    /// Unlike most members, this returns the DTO directly instead of an operation result.
    /// </summary>
    AssessmentDto Get(Guid assessmentId, bool includeDeleted = false);

    /// <summary>
    /// Pass a CursorPagedRequest keyed by AssessmentCursor. Wound assessments are included unless
    /// includeWoundAssessments is set to false.
    /// </summary>
    IOperationResult<CursorPagedDatasetResponse<AssessmentDto>> GetByPatient(
        Guid patientId,
        CursorPagedRequest<AssessmentCursor> cursorPagedRequest,
        bool includeWoundAssessments = true,
        TimelineFilter timelineFilter = null);

    /// <summary>
    /// Returns a plain array rather than a page, optionally narrowed by a NodaTime instant.
    /// </summary>
    IOperationResult<AssessmentDto[]> GetWoundAssessmentsByPatient(
        Guid patientId,
        NodaTime.Instant? fromDateTime);

    IOperationResult<CursorPagedDatasetResponse<AssessmentDto>> GetByWound(
        Guid woundId,
        CursorPagedRequest<AssessmentCursor> cursorPagedRequest,
        TimelineFilter timelineFilter = null);

    IOperationResult<AssessmentDto[]> GetByOrder(Guid orderId);

    /// <summary>
    /// Returns the saved Series entity, not a DTO.
    /// </summary>
    IOperationResult<Series> SaveAssessment(AssessmentDto assessment);
    
    /// <summary>
    /// Has no return value and takes the INoteCollectionDto view, so any DTO that implements it can
    /// be checked; anatomyId is optional.
    /// </summary>
    void ValidateNotes(INoteCollectionDto assessment, Guid? anatomyId = null);

    Task<IOperationResult> DeleteAssessment(Guid assessmentId, string reason);

    Task<IOperationResult> MoveAssessment(Guid assessmentId,MoveAssessmentDto moveAssessment);

    Task<IOperationResult> ChangeAssessmentDate(Guid assessmentId, DateChangeDto dateChange);

    /// <summary>
    /// The tuple holds the total and signed counts, and woundId is nullable.
    /// </summary>
    IOperationResult<(int total, int signed)> GetAssessmentCount(Guid patientId, Guid? woundId);

    List<WoundAttribute> GetWoundAttributes(Guid seriesId);

    IOperationResult<IList<PersistentNoteSetDto>> GetPersistentNotes(
        AssessmentTypeVersionId assessmentTypeVersionId,
        Guid? patientId,
        Guid? woundId);

    IOperationResult<List<PersistentNoteAssessmentDto>> GetPersistentNotesByAssessmentType(
        AssessmentTypeVersionId assessmentTypeVersionId,
        SilhouetteUserInfo user,
        bool applyShortlistFilter = false);

    Task<IOperationResult<AssessmentSignatureDto>> SignAssessment(SignAssessmentRequest request);

    /// <summary>
    /// Signs many assessments at once for a given staff user and runs synchronously.
    /// SignAssessment, by contrast, is asynchronous and takes a request object.
    /// </summary>
    IOperationResult SignAssessments(IReadOnlyList<Guid> assessmentIds, StaffUser signingUser);
}
