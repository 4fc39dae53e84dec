/*
 * Reads and replaces the timeline summary of an assessment type version. Get and
 * GetTimelineSummaryByAttributeType read stored entries through ITimelineSummaryRepository and map
 * them to TimelineSummaryDto. Save finds the version from the DTO's type id and definition
 * version, refuses system and patient notes types, and validates the items. In one ReadCommitted
 * transaction it then updates matching entries, creates new ones and deletes those no longer
 * listed. Afterwards it evicts the cached definition so the next AssessmentTypeDataLoader read
 * sees the new summary.
 */
using System;
using System.Data;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.AssessmentType.TimelineSummary
{
    public class TimelineSummaryService : ITimelineSummaryService
    {
        private readonly ITimelineSummaryRepository timelineSummaryRepository;
        private readonly ITimelineSummaryValidator timelineSummaryValidator;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public TimelineSummaryService(ITimelineSummaryRepository timelineSummaryRepository,
            ITimelineSummaryValidator timelineSummaryValidator,
            IAssessmentRepository assessmentRepository,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.timelineSummaryRepository = timelineSummaryRepository ?? throw new ArgumentNullException(nameof(timelineSummaryRepository));
            this.timelineSummaryValidator = timelineSummaryValidator ?? throw new ArgumentNullException(nameof(timelineSummaryValidator));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        /// <summary>
        /// Looks up the version row first because the repository is keyed by that row's Id, not by
        /// the type id and definition version pair. The DTO echoes the type id and takes
        /// DefinitionVersion from the row.
        /// </summary>
        public IOperationResult<TimelineSummaryDto> Get(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            if (assessmentTypeVersionId == null)
            {
                return OperationResult<TimelineSummaryDto>.Error(OperationStatus.BadRequest,
                    "AssessmentTypeVersion must be provided.");
            }

            var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);

            // An unknown version is a BadRequest without a message, unlike the null case above.
            if (assessmentTypeVersion == null)
            {
                return OperationResult<TimelineSummaryDto>.Error(OperationStatus.BadRequest);
            }

            var timelineSummaries = timelineSummaryRepository.GetByAssessmentTypeVersion(assessmentTypeVersion.Id);
            var timelineSummaryDto = new TimelineSummaryDto
            {
                AssessmentTypeId = assessmentTypeVersionId.AssessmentTypeId,
                DefinitionVersion = assessmentTypeVersion.DefinitionVersion,
                Items = timelineSummaries.Select(TimelineSummaryItemDto.Map).ToList()
            };

            return OperationResult<TimelineSummaryDto>.Ok(timelineSummaryDto);
        }

        /// <summary>
        /// Collects entries for one attribute type without resolving any version, so
        /// AssessmentTypeId and DefinitionVersion keep their default values.
        /// </summary>
        public IOperationResult<TimelineSummaryDto> GetTimelineSummaryByAttributeType(Guid attributeTypeId)
        {
            var timelineSummaries = timelineSummaryRepository.GetByAttributeType(attributeTypeId);
            var timelineSummaryDto = new TimelineSummaryDto
            {
                Items = timelineSummaries.Select(TimelineSummaryItemDto.Map).ToList(),
            };
            return OperationResult<TimelineSummaryDto>.Ok(timelineSummaryDto);
        }

        /// <summary>
        /// Treats the posted items as the complete new summary: an entry is updated when its
        /// attribute type is listed, created when new and deleted when missing. For example, stored
        /// entries for A and B with input [B "x", C "y"] update B to label x and order 0, create C
        /// with order 1, and delete A.
        /// </summary>
        public IOperationResult<TimelineSummaryDto> Save(TimelineSummaryDto timelineSummaryDto)
        {
            if (timelineSummaryDto == null)
            {
                throw new ArgumentNullException(nameof(timelineSummaryDto));
            }

            var assessmentTypeVersionId =
                new AssessmentTypeVersionId(timelineSummaryDto.AssessmentTypeId, timelineSummaryDto.DefinitionVersion);
            var assessmentTypeVersion =
                assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);

            if (assessmentTypeVersion == null)
            {
                return OperationResult<TimelineSummaryDto>.Error(OperationStatus.Error,
                    "Unknown AssessmentTypeVersion.");
            }

            // These checks run before the transaction opens, so rejected types cause no writes.
            if (assessmentTypeVersion.AssessmentTypeType.IsSystemAssessmentType() ||
                assessmentTypeVersion.AssessmentTypeType == DataAccess.Domain.AssessmentType.Type.PatientNotes)
            {
                return OperationResult<TimelineSummaryDto>.Error(OperationStatus.Error,
                    "System and Patient Notes assessment types do not have a Timeline summary.");
            }

            // The loaded definition is used only to look up each item's attribute type.
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersion.Id);

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Validation runs first, so per-item validation errors or duplicate attribute type
                // ids stop Save before any entry is touched.
                var errors = timelineSummaryValidator.TimelineSummaryValidation(timelineSummaryDto);
                if (errors.Any())
                {
                    return OperationResult<TimelineSummaryDto>.Error(OperationStatus.Error, errors.ToArray());
                }

                var timelineSummaries = timelineSummaryRepository.GetByAssessmentTypeVersion(assessmentTypeVersion.Id);

                var inputAttributeTypeIds = timelineSummaryDto.Items.Select(i => i.AttributeTypeId).ToArray();
                // Deletions are worked out up front from the stored entries but carried out only
                // after all items have been written.
                var timelineSummariesToDelete = timelineSummaries
                    .Where(i => !inputAttributeTypeIds.Contains(i.AttributeTypeId))
                    .ToArray();

                // The index i is stored as orderIndex, so the order of Items defines the stored
                // order and is renumbered from 0 on every save.
                for (var i = 0; i < timelineSummaryDto.Items.Count; i++)
                {
                    var item = timelineSummaryDto.Items[i];

                    // These checks run per item inside the loop, so an invalid item at position 2
                    // returns after items 0 and 1 have been written but before Commit is reached.
                    if (!assessmentTypeData.TryGetAttributeType(item.AttributeTypeId, out var attributeType))
                    {
                        return OperationResult<TimelineSummaryDto>.Error(OperationStatus.Error,
                            "Valid AttributeTypeId must be provided.");
                    }

                    if (attributeType.DataType == DataAccess.DataTypes.AttributeTypeDataType.InfoNote)
                    {
                        return OperationResult<TimelineSummaryDto>.Error(OperationStatus.Error,
                            "Information notes cannot be added to the timeline summary.");
                    }

                    // Matching is by attribute type, which the validator's duplicate check keeps
                    // unique within the input.
                    var dbTimelineSummary = timelineSummaries.FirstOrDefault(dbTimelineSummary =>
                        dbTimelineSummary.AttributeTypeId == item.AttributeTypeId);

                    if (dbTimelineSummary != null)
                    {
                        dbTimelineSummary.Row.label = item.Label;
                        dbTimelineSummary.Row.orderIndex = i;
                        dbTimelineSummary.Save(true);
                    }
                    else
                    {
                        timelineSummaryRepository.CreateTimelineSummary(assessmentTypeVersion.Id, item.AttributeTypeId, item.Label, i);
                    }
                }

                foreach (var timelineSummary in timelineSummariesToDelete)
                {
                    timelineSummaryRepository.Delete(timelineSummary.Id);
                }

                transaction.Commit();
            }

            // Eviction follows the commit so the cached AssessmentTypeData, which the definition
            // endpoint reads for its timeline items and ETag, is rebuilt from the committed rows.
            assessmentTypeDataLoader.RemoveCachedDefinition(assessmentTypeVersion.Id);

            return OperationResult<TimelineSummaryDto>.Ok(timelineSummaryDto);
        }
    }
}
