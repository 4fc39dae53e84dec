/*
 * Validates SDR headers with the same checks as the all-required strategy, except that patientid
 * and imagetype are optional. Creation date, filename and staff user must be present. A missing
 * patient or image type passes. A value that is present must still be the GUID of an existing
 * patient or a supported image type. All errors are collected and returned together rather than
 * stopping at the first.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Services;

namespace Silhouette.M2.Api.Validator
{
    public class StarValidationStrategy : BaseSdrValidationStrategy
    {
        public StarValidationStrategy(IM2APIPersistence silhouetteStarPersistence) : base(silhouetteStarPersistence)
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

            headers.TryGetValue("imagetype", out var imageType);
            headers.TryGetValue("creationdate", out var creationDate);
            headers.TryGetValue("filename", out var fileName);
            headers.TryGetValue("staffuserid", out var staffUserId);
            headers.TryGetValue("patientid", out var patientId);
            errors.AddRange(ValidateCreationDate(creationDate, true));
            errors.AddRange(ValidateFilename(fileName, true));
            errors.AddRange(ValidateStaffUserIdentifier(staffUserId, true));
            // An absent or blank patientid adds no error and triggers no lookup. A non-GUID value
            // still fails.
            errors.AddRange(ValidatePatientIdentifier(patientId, false));
            // An absent image type is accepted, but an unsupported one such as "xyz" still yields
            // "Unsupported image type".
            errors.AddRange(ValidateImageType(imageType, false));
            return errors;
        }
    }
}
