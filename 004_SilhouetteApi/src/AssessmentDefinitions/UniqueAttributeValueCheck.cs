/*
 * Decides whether an attribute value is already used, choosing the search by the kind of the
 * assessment type. IsAttributeValueUnique first loads the assessment type from the DTO. It then
 * searches patients for patient types, or wound attributes for wound and series types. The value
 * counts as unique only when that search finds nothing. Bad input and unsupported kinds come back
 * as OperationResult errors instead of exceptions. The one exception is a null data loader, which
 * the constructor rejects.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using System;
using System.Linq;

namespace Silhouette.Api.AssessmentDefinitions
{
    public class UniqueAttributeValueCheck : IUniqueAttributeValueCheck
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public UniqueAttributeValueCheck(IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.assessmentTypeDataLoader =
                assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        /// <summary>
        /// A null DTO returns an Invalid error, and an assessment type id that loads nothing
        /// returns Invalid keyed on AssessmentTypeId. Only a completed search gives Ok.
        /// </summary>
        public OperationResult<bool> IsAttributeValueUnique(AttributeUniqueDto attributeValue)
        {
            if (attributeValue == null)
            {
                return OperationResult<bool>.Error(OperationStatus.Invalid, "attributeValue cannot be null");
            }

            var assessment = Silhouette.DataAccess.Domain.AssessmentType.Load(attributeValue.AssessmentTypeId);
            if (assessment == null)
            {
                return OperationResult<bool>.Error(OperationStatus.Invalid,
                    new OperationError(nameof(attributeValue.AssessmentTypeId), "Unknown assessment type"));
            }

            // Stays null when no match is found. Only the first match's id is kept, because the
            // result depends solely on whether any match exists.
            Guid? existingItemId = null;
            switch (assessment.AssessmentTypeType)
            {
                case Silhouette.DataAccess.Domain.AssessmentType.Type.Patient:
                    var existingPatient = Silhouette.DataAccess.Domain.Patient.FindPatientsWithValueForAttributeTypeKey(attributeValue.AttributeTypeKey,
                        attributeValue.Value, attributeValue.EntityId);

                    if (existingPatient.Any())
                    {
                        existingItemId = existingPatient.First().Id;
                    }

                    break;

                case Silhouette.DataAccess.Domain.AssessmentType.Type.Wound:
                case Silhouette.DataAccess.Domain.AssessmentType.Type.Series:
                    var existingSeries =
                        WoundAttribute.FindSeriesWithValueForAttributeTypeKey(attributeValue.AttributeTypeKey, attributeValue.Value,
                            attributeValue.EntityId);

                    if (existingSeries.Any())
                    {
                        existingItemId = existingSeries.First();
                    }

                    break;

                // Assessment types other than patient, wound and series return Unsupported, with
                // the error keyed on AttributeTypeKey.
                default:
                    return OperationResult<bool>.Error(OperationStatus.Unsupported,
                        new OperationError(nameof(attributeValue.AttributeTypeKey), "Unknown assessment type"));
            }

            // For example, if the patient search returns one row, existingItemId is set and the
            // result is Ok(false). If it returns no rows, the result is Ok(true).
            var isUnique = !existingItemId.HasValue;
            return OperationResult<bool>.Ok(isUnique);
        }
    }
}
