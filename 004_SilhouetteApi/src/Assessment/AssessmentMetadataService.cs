/*
 * Builds the metadata for one assessment. It loads the assessment, then its type version to get
 * the type id and definition version. It then reads the latest AssessmentCreated and
 * AssessmentUpdated audit entries and turns each into a date and an author. An unknown id returns
 * an InvalidInput result instead of throwing.
 */
using System;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Assessment
{
    public class AssessmentMetadataService(
        IAssessmentRepository assessmentRepository, 
        IAssessmentTypeDataLoader assessmentTypeDataLoader,
        IAuditRepository auditRepository,
        IStaffUserRepository staffUserRepository) 
        : IAssessmentMetadataService
    {
        private readonly IAssessmentRepository assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        private readonly IAuditRepository auditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
        private readonly IStaffUserRepository staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));

        public IOperationResult<AssessmentMetadataDto> GetMetadata(Guid assessmentId)
        {
            // A null result here is reported as invalid input, so a missing assessment never
            // reaches the type loader or the audit lookups.
            var assessment = assessmentRepository.Get(assessmentId);

            if (assessment == null)
            {
                return OperationResult<AssessmentMetadataDto>.Error(OperationStatus.InvalidInput, "Invalid id provided");
            }

            var assessmentType = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);
            // Created and Updated are resolved separately, and either can be null if no audit
            // entry of that action exists for the assessment.
            var created = GetAction(assessment.Id, AuditAction.AssessmentCreated);
            var updated = GetAction(assessment.Id, AuditAction.AssessmentUpdated);

            var metadata = new AssessmentMetadataDto
            {
                Id = assessment.Id,
                DefinitionVersion = assessmentType.AssessmentTypeVersion.DefinitionVersion,
                AssessmentTypeId = assessmentType.AssessmentTypeVersion.AssessmentTypeId,
                Created = created,
                Updated = updated
            };

            return OperationResult<AssessmentMetadataDto>.Ok(metadata);
        }
        
        /// <summary>
        /// Returns null when there is no entry. ChangedBy starts as the entry's ClientId and is
        /// replaced by the staff user's UserName when the entry has a StaffUserId. For example, an
        /// update made by a staff user reports that user's login name, while one with no staff user
        /// keeps the client id.
        /// </summary>
        private AssessmentChangeDto GetAction(Guid objectId, AuditAction actionType)
        {
            var latestUpdate = auditRepository.GetLatestActionForEntity(objectId, actionType);

            if (latestUpdate == null)
            {
                return null;
            }

            var changedBy = latestUpdate.ClientId;

            if (latestUpdate.StaffUserId.HasValue)
            {
                var user = staffUserRepository.Get(latestUpdate.StaffUserId.Value);
                changedBy = user.UserName;
            }

            // ActionDate is reported as an offset date-time in UTC.
            var action = new AssessmentChangeDto
            {
                Date = latestUpdate.ActionDate.ToOffsetDateTimeInUtc(),
                ChangedBy = changedBy
            };

            return action;
        }
    }
}
