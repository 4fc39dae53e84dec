/*
 * Validates SDR headers with every field mandatory. CanSaveSdr reads five values from the header
 * dictionary, runs every check instead of stopping at the first failure, and returns all errors
 * together. Patient and staff identifiers must be GUIDs of existing records, the creation date
 * must match the exact format, the filename must be a GUID, and the image type must be supported.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.M2.Api.Validator
{
    public class LiteValidationStrategy : BaseSdrValidationStrategy
    {
        public LiteValidationStrategy(IM2APIPersistence silhouetteStarPersistence) : base(silhouetteStarPersistence)
        {
        }

        public override IReadOnlyCollection<OperationError> CanSaveSdr(Dictionary<string, string> headers)
        {
            var errors = new List<OperationError>();
            // A null dictionary produces a single HEADERS error and skips all field checks.
            if (headers == null)
            {
                errors.Add(new OperationError("HEADERS", "Missing Header values"));
                return errors;
            }

            // A missing key leaves the variable null, which the required checks report as "is
            // required". Whether key case matters depends on the comparer the caller built the
            // dictionary with.
            headers.TryGetValue("imagetype", out var imageType);
            headers.TryGetValue("creationdate", out var creationDate);
            headers.TryGetValue("filename", out var fileName);
            headers.TryGetValue("staffuserid", out var staffUserId);
            headers.TryGetValue("patientid", out var patientId);
            // The order of these calls fixes the order of errors in the result.
            errors.AddRange(ValidateCreationDate(creationDate, true));
            errors.AddRange(ValidateFilename(fileName, true));
            errors.AddRange(ValidateStaffUserIdentifier(staffUserId, true));
            errors.AddRange(ValidatePatientIdentifier(patientId, true));
            errors.AddRange(ValidateImageType(imageType, true));
            return errors;
        }
    }
}
