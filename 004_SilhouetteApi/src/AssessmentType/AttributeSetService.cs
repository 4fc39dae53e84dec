/*
 * Reads and updates attribute sets through the attribute repository and maps rows to DTOs with
 * AttributeMapper. Update runs the validator first, then loads the row and refuses published sets.
 * Inside one read-committed transaction it deletes validations and attribute types left out of the
 * DTO, rewrites the order of the remaining items from their DTO positions, and saves the set as a
 * draft. Removing an attribute type also deletes the timeline summaries tied to it. After the
 * commit the set is read back through Get, so callers receive the stored state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silhouette.Api.AssessmentDefinitions;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.AssessmentType
{
    using Silhouette.DataAccess;

    public class AttributeSetService : IAttributeSetService
    {
        private readonly IAttributeRepository attributeRepository;

        private readonly IAttributeSetValidator attributeSetValidator;

        private readonly IAssessmentRepository assessmentRepository;

        private readonly ITimelineSummaryRepository timelineSummaryRepository;

        public AttributeSetService(IAttributeRepository attributeRepository, IAttributeSetValidator attributeSetValidator, IAssessmentRepository assessmentRepository, ITimelineSummaryRepository timelineSummaryRepository)
        {
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.attributeSetValidator = attributeSetValidator ?? throw new ArgumentNullException(nameof(attributeSetValidator));
            this.timelineSummaryRepository = timelineSummaryRepository ?? throw new ArgumentNullException(nameof(timelineSummaryRepository));
            this.assessmentRepository = assessmentRepository;
        }

        /// <summary>
        /// Returns NotFound when the repository has no set for the id, and otherwise the mapped
        /// DTO.
        /// </summary>
        public IOperationResult<AttributeSetDto> Get(Guid id)
        {
            var attributeSet = this.attributeRepository.GetAttributeSet(id);
            if (attributeSet == null)
            {
                return OperationResult<AttributeSetDto>.Error(OperationStatus.NotFound);
            }

            var attributeSetDto = AttributeMapper.Map(attributeSet);
            return OperationResult<AttributeSetDto>.Ok(attributeSetDto);
        }

        /// <summary>
        /// Looks up the assessment type first and answers BadRequest, not NotFound, for an unknown
        /// id. Patient notes use their own repository query. Every other type is mapped to its
        /// attribute set type, and all sets of that type are fetched.
        /// </summary>
        public IOperationResult<List<AttributeSetDto>> GetAssignableToAssessmentType(Guid assessmentTypeId)
        {
            var assessmentType = this.assessmentRepository.GetAssessmentType(assessmentTypeId);
            if (assessmentType == null)
            {
                return OperationResult<List<AttributeSetDto>>.Error(OperationStatus.BadRequest, "Invalid AssessmentTypeId");
            }

            IReadOnlyList<AttributeSet> attributeSets;
            if (assessmentType.AssessmentTypeType == Silhouette.DataAccess.Domain.AssessmentType.Type.PatientNote)
            {
                attributeSets = this.attributeRepository.GetAttributeSetsAssignablePatientNoteAssessmentType(assessmentTypeId);
            }
            else
            {
                var attributeSetType = assessmentType.AssessmentTypeType.MapToAttributeSetType();
                attributeSets = this.attributeRepository.GetAttributeSetsByType(attributeSetType);
            }

            // Non-draft sets are dropped before mapping, so only drafts are returned.
            var attributeSetDtos = attributeSets.Where(set => set.IsDraft())
                .Select(AttributeMapper.Map)
                .ToList();

            return OperationResult<List<AttributeSetDto>>.Ok(attributeSetDtos);
        }

        public IOperationResult<AttributeSetDto> Update(AttributeSetDto attributeSetDto)
        {
            var validationMessages = this.attributeSetValidator.CanUpdate(attributeSetDto);
            // Any validator error returns here, so the steps below can rely on a non-null Id and
            // non-null definition and validation lists.
            if (validationMessages.Any())
            {
                return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, validationMessages.ToArray());
            }

            var row = this.attributeRepository.GetAttributeSet(attributeSetDto.Id.Value);
            if (row == null)
            {
                return OperationResult<AttributeSetDto>.Error(OperationStatus.NotFound);
            }

            // A published set is refused outright; on success the set is saved as a draft again
            // below.
            if (row.VersionType == AttributeSetVersionType.Published)
            {
                return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, "Cannot edit a published Chart Category");
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Any current validation whose id is missing from the DTO's validation list is
                // deleted. The ones that are listed stay and are reordered later.
                var currentValidations = this.attributeRepository.GetAttributeValidationsByAttributeSet(attributeSetDto.Id.Value);
                foreach (var attributeValidationAttributeSet in currentValidations)
                {
                    if (attributeSetDto.AttributeSetValidations.All(validation => validation.Id != attributeValidationAttributeSet.Id))
                    {
                        attributeValidationAttributeSet.Delete(false);
                    }
                }

                // Attribute types are compared by id: those in the set but not in the DTO's
                // definitions are the removal candidates.
                var currentAttributeTypes = this.attributeRepository.GetAttributeTypesByAttributeSet(attributeSetDto.Id.Value).ToList();
                var wantedAttributeTypes = attributeSetDto.AttributeDefinitions.Select(at => at.Id).ToList();
                var attributeTypesToRemove = currentAttributeTypes
                    .Where(attributeType => !wantedAttributeTypes.Contains(attributeType.Id))
                    .ToList();

                var attributeTypeIdsToRemove = attributeTypesToRemove.Select(at => at.Id).ToList();
                // Each candidate must pass every check below before it and its timeline summaries
                // are deleted. The first failing check returns BadRequest without reaching Commit.
                foreach (var attributeType in attributeTypesToRemove)
                {
                    if (!attributeType.CanRemove())
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, "Cannot remove a non removeable Chart Item");
                    }

                    // The check receives the ids of all types removed in this update, not just
                    // this one.
                    if (attributeType.IsInUseByVisibilityExpression(attributeTypeIdsToRemove))
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, "Cannot remove a chart item that is used in one or more visibility expressions.");
                    }

                    if (attributeType.IsInUseByAttributeSetValidation())
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, "Cannot remove a chart item that is used in one or more conditional validation rules.");
                    }

                    if (attributeType.IsUsedAsAttributeSetValidationDisplayAttribute())
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest, "Cannot remove a chart item that is used to display one or more conditional validation rules.");
                    }

                    attributeType.Delete(false);
                    var timelineSummaries = this.timelineSummaryRepository.GetByAttributeType(attributeType.Id);
                    foreach (var timelineSummary in timelineSummaries)
                    {
                        timelineSummary.Delete(false);
                    }
                }

                // The position in the DTO list becomes the new orderIndex. Every definition must
                // match an existing attribute type; an unknown or empty id returns BadRequest, so
                // this method cannot add items.
                for (var i = 0; i < attributeSetDto.AttributeDefinitions.Count; i++)
                {
                    var attributeDefinition = attributeSetDto.AttributeDefinitions[i];
                    var attributeType = currentAttributeTypes.SingleOrDefault(definition => definition.Id == attributeDefinition.Id);
                    if (attributeType?.Id == Guid.Empty || attributeType == null)
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest);
                    }

                    // Only changed rows are saved. With DTO order [B, A] and stored indexes A=0,
                    // B=1, B becomes 0 and A becomes 1, and both are saved; an unchanged order
                    // saves nothing.
                    if (i != attributeType.Row.orderIndex)
                    {
                        attributeType.Row.orderIndex = i;
                        attributeType.Save(true);
                    }
                }

                // Validations are ordered the same way, with the list position becoming
                // evaluationOrder, and each one must match a current validation.
                for (var i = 0; i < attributeSetDto.AttributeSetValidations.Count; i++)
                {
                    var attributeSetValidation = attributeSetDto.AttributeSetValidations[i];
                    var validation = currentValidations.SingleOrDefault(current => current.Id == attributeSetValidation.Id);
                    if (validation?.Id == Guid.Empty || validation == null)
                    {
                        return OperationResult<AttributeSetDto>.Error(OperationStatus.BadRequest);
                    }

                    if (i != validation.Row.evaluationOrder)
                    {
                        validation.Row.evaluationOrder = i;
                        validation.Save(true);
                    }
                }

                // Name, description, and viewer and editor info are copied from the DTO, and the
                // version type is set to Draft before the single commit.
                row.Name = attributeSetDto.Name;
                row.Description = attributeSetDto.Description;
                row.ViewerInfo = attributeSetDto.ViewerInfo;
                row.EditorInfo = attributeSetDto.EditorInfo;
                row.VersionType = AttributeSetVersionType.Draft;
                row.Save(true);
                transaction.Commit();
            }

            // Reading back through Get returns the mapped state as stored, including the new
            // order.
            return this.Get(attributeSetDto.Id.Value);
        }
    }
}
