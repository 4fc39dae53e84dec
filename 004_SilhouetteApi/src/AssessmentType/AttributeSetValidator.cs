/*
 * Decides whether an attribute set DTO may be used for an update and returns the reasons it may
 * not; an empty list means it may. A missing DTO or Id, or any failure from TryValidateObject,
 * ends the checks early, while the later checks accumulate. The stored set is then loaded to
 * refuse the 'order' chart category and duplicate names among sets of the same type.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.AssessmentType
{
    using Silhouette.DataAccess;

    public sealed class AttributeSetValidator : BaseValidator, IAttributeSetValidator
    {
        private readonly IAttributeRepository attributeRepository;

        public AttributeSetValidator(IAttributeRepository attributeRepository)
        {
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
        }

        public IReadOnlyList<OperationError> CanUpdate(AttributeSetDto attributeSetDto)
        {
            var validationResults = new List<OperationError>();

            if (attributeSetDto == null || !attributeSetDto.Id.HasValue)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an attribute set to update."));
                return validationResults;
            }

            validationResults = this.TryValidateObject(attributeSetDto);
            if (validationResults.Any())
            {
                return validationResults;
            }

            // This error is recorded but does not return early, so the repository checks below
            // still run.
            if (attributeSetDto.AttributeDefinitions == null || attributeSetDto.AttributeSetValidations == null)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an attribute definitions and validations to update."));
            }

            var attributeSet = this.attributeRepository.GetAttributeSet(attributeSetDto.Id.Value);
            // A set the repository cannot find skips both checks here; the service later answers
            // NotFound for it.
            if (attributeSet != null && attributeSet.AttributeSetKey == DataAccessConstants.OrderAttributeSetKey)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Chart category 'order' can not be updated."));
            }

            if (attributeSet != null && !NameIsUnique(attributeSetDto.Name, attributeSet.AttributeSetType, attributeSet.AttributeSetKey))
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto.Name), "Chart category must have a unique name"));
            }

            return validationResults;
        }

        /// <summary>
        /// Compares names case-insensitively among sets of one type and leaves out the set with the
        /// given key, so an update may keep its own name. Renaming set K to "vitals" fails only if
        /// another set is named "Vitals", and a null key compares against all sets.
        /// </summary>
        public bool NameIsUnique(string name, AttributeSetType type, Guid? ignoreAttributeSetKey)
        {
            var sets = this.attributeRepository.GetAttributeSetsByType(type)
                .Where(set => ignoreAttributeSetKey is null || set.AttributeSetKey != ignoreAttributeSetKey);

            return !sets.Any(set => set.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
