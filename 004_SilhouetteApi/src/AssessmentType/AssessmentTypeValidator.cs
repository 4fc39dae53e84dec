/*
 * Checks an assessment type DTO and returns every rule it breaks as a list of errors, which is
 * empty when the DTO passes. A null DTO yields one error at once. Otherwise each check runs on its
 * own, so the caller gets all problems together. The rules cover required text fields with length
 * limits, a defined type value, the abbreviation patient notes need, protection for system
 * assessment types, and attribute sets that must carry ids.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.AssessmentType
{
    using Silhouette.DataAccess;

    public sealed class AssessmentTypeValidator : BaseValidator, IAssessmentTypeValidator
    {
        public IReadOnlyList<OperationError> Validate(AssessmentTypeDto assessmentTypeDto)
        {
            var validationResults = new List<OperationError>();

            if (assessmentTypeDto == null)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an assessment type."));
                // Stops here because every later check reads the DTO's members.
                return validationResults;
            }

            if (string.IsNullOrEmpty(assessmentTypeDto.Name))
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an assessment name."));
            }

            if (string.IsNullOrEmpty(assessmentTypeDto.Description))
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an assessment description."));
            }

            // Enum.IsDefined rejects integer values that were cast or bound into the enum but
            // match no named member.
            if (!Enum.IsDefined(typeof(Silhouette.DataAccess.Domain.AssessmentType.Type), assessmentTypeDto.Type))
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide a valid assessment type."));
            }

            // System assessment types can be edited but not created: a DTO without an Id is
            // refused. For the Order assessment type, the 'Order' attribute set must also stay in
            // first position.
            if (assessmentTypeDto.Type.IsSystemAssessmentType())
            {
                if (!assessmentTypeDto.Id.HasValue)
                {
                    validationResults.Add(new OperationError(nameof(AttributeSetDto), "Cannot create system assessment types."));
                }
                else if (assessmentTypeDto.Id == DataAccessConstants.OrderAssessmentTypeId)
                {
                    if (assessmentTypeDto.AttributeSets.IsNullOrEmpty())
                    {
                        validationResults.Add(new OperationError(nameof(AttributeSetDto), "Chart category 'Order' missing in Order assessment type."));
                    }
                    else if (assessmentTypeDto.AttributeSets.First().AttributeSetKey != DataAccessConstants.OrderAttributeSetKey)
                    {
                        validationResults.Add(new OperationError(nameof(AttributeSetDto), "Chart category 'Order' cannot be re-ordered."));
                    }
                }
            }

            // The null-conditional comparison is false for a null name, so only the required check
            // above reports a missing name.
            if (assessmentTypeDto.Name?.Length > 255)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Assessment name cannot have more than 255 characters."));
            }

            if (assessmentTypeDto.Description?.Length > 255)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Assessment description cannot have more than 255 characters."));
            }

            // Only patient notes need an abbreviation, and here whitespace counts as missing,
            // unlike in the name and description checks.
            if (assessmentTypeDto.Type == Silhouette.DataAccess.Domain.AssessmentType.Type.PatientNote && string.IsNullOrWhiteSpace(assessmentTypeDto.Abbreviation))
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide a valid assessment abbreviation."));
            }

            // This applies to every type: an abbreviation such as "ABCD", with length 4, fails.
            if (assessmentTypeDto.Abbreviation?.Length > 3)
            {
                validationResults.Add(new OperationError(nameof(AttributeSetDto), "Assessment abbreviation cannot have more than 3 characters."));
            }

            // A null list skips the id check, and an empty list passes it.
            if (assessmentTypeDto.AttributeSets != null)
            {
                if (assessmentTypeDto.AttributeSets.Any(a => !a.Id.HasValue))
                {
                    validationResults.Add(new OperationError(nameof(AttributeSetDto), "Please provide an attribute set id."));
                }
            }

            return validationResults;
        }
    }
}
