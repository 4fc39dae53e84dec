/*
 * Provides the shared header checks for saving an SDR. Subclasses implement CanSaveSdr and combine
 * the protected helpers, each of which returns a new list of OperationError keyed by the header
 * name. Most helpers follow one pattern. When a value is required and is null or whitespace, they
 * return a single "required" error at once. When the value is blank and optional, they return an
 * empty list. Otherwise they check the format and, for patient and staff identifiers, look up
 * existence through the injected persistence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Services;

namespace Silhouette.M2.Api.Validator
{
    public abstract class BaseSdrValidationStrategy : ISdrValidationStrategy
    {
        /// <summary>
        /// Used only to confirm that a parsed patient or staff user GUID refers to an existing
        /// record.
        /// </summary>
        private readonly IM2APIPersistence silhouetteStarPersistence;
        /// <summary>
        /// Exact pattern a creation date must match: four-digit year, two-digit month and day, and
        /// 24-hour time, separated by slashes and colons. The same text is shown to callers in the
        /// error message.
        /// </summary>
        private readonly string dateFormat = "yyyy/MM/dd HH:mm:ss";

        protected BaseSdrValidationStrategy(IM2APIPersistence silhouetteStarPersistence)
        {
            this.silhouetteStarPersistence = silhouetteStarPersistence;
        }

        /// <summary>
        /// Each subclass decides which headers are mandatory. An empty result means no check
        /// failed.
        /// </summary>
        public abstract IReadOnlyCollection<OperationError> CanSaveSdr(Dictionary<string, string> headers);

        /// <summary>
        /// The value is looked up in ImageTypeHelper.SupportedImageTypes exactly as given, with no
        /// trimming or case change, so matching follows that collection's Contains.
        /// </summary>
        public IReadOnlyList<OperationError> ValidateImageType(string imageType, bool required)
        {
            var errors = new List<OperationError>();
            if (required && string.IsNullOrWhiteSpace(imageType))
            {
                errors.Add(new OperationError("imagetype", "Image type is required"));
                return errors;
            }

            // An optional blank value skips the membership test entirely.
            if (!string.IsNullOrWhiteSpace(imageType) && !ImageTypeHelper.SupportedImageTypes.Contains(imageType))
            {
                errors.Add(new OperationError("imagetype", "Unsupported image type"));
            }

            return errors;
        }

        protected virtual IReadOnlyList<OperationError> ValidatePatientIdentifier(string patientIdentifier, bool required)
        {
            var errors = new List<OperationError>();
            if (required && string.IsNullOrWhiteSpace(patientIdentifier))
            {
                errors.Add(new OperationError("patientid", "Patient identifier is required"));
                return errors;
            }

            // Format is checked before existence, so text that is not a GUID never reaches the
            // persistence layer.
            if (!string.IsNullOrWhiteSpace(patientIdentifier))
            {
                var parseable = Guid.TryParse(patientIdentifier, out var guid);
                if (!parseable)
                {
                    errors.Add(new OperationError("patientid", "Patient identifier is invalid. Required format should be GUID parsable"));
                }
                else
                {
                    // Each call performs one patient lookup. A null result is the only signal of a
                    // missing patient.
                    var patient = silhouetteStarPersistence.LoadPatientDto(guid);
                    if (patient == null)
                    {
                        errors.Add(new OperationError("patientid", "Patient does not exist"));
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Unlike the other helpers there is no required flag: blank input always fails. A
        /// parameterName of "x" yields the message "x is required".
        /// </summary>
        protected virtual IReadOnlyList<OperationError> ValidateString(string parameterName, string value)
        {
            var errors = new List<OperationError>();
            if (string.IsNullOrWhiteSpace(value))
            {
                errors.Add(new OperationError(parameterName, $"{parameterName} is required"));
            }

            return errors;
        }

        protected virtual IReadOnlyList<OperationError> ValidateNumber(string parameterName, string value, bool required)
        {
            var errors = new List<OperationError>();
            if (required && string.IsNullOrWhiteSpace(value))
            {
                errors.Add(new OperationError(parameterName, $"{parameterName} is required"));
                return errors;
            }

            // Parsing uses the current culture, so whether "1.5" or "1,5" is accepted depends on
            // the server locale. A blank value fails to parse here but is excluded by the check
            // below.
            var parseable = double.TryParse(value, out var result);
            if (!string.IsNullOrWhiteSpace(value) && !parseable)
            {
                errors.Add(new OperationError(parameterName, $"{parameterName} is invalid"));
            }

            return errors;
        }

        protected virtual IReadOnlyList<OperationError> ValidateStaffUserIdentifier(string staffUserIdentifier, bool required)
        {
            var errors = new List<OperationError>();
            if (required && string.IsNullOrWhiteSpace(staffUserIdentifier))
            {
                errors.Add(new OperationError("staffuserid", "Staff user id is required"));
                return errors;
            }

            if (!string.IsNullOrWhiteSpace(staffUserIdentifier))
            {
                // Same two-stage check as the patient identifier: first the GUID format, then a
                // staff user lookup that must return non-null.
                var parseable = Guid.TryParse(staffUserIdentifier, out var guid);
                if (!parseable)
                {
                    errors.Add(new OperationError("staffuserid", "Staff user is invalid. Required format should be GUID parsable"));
                }
                else
                {
                    var staffUser = silhouetteStarPersistence.LoadStaffUser(guid, false);
                    if (staffUser == null)
                    {
                        errors.Add(new OperationError("staffuserid", "Staff user does not exist"));
                    }
                }
            }

            return errors;
        }

        protected virtual IReadOnlyList<OperationError> ValidateFilename(string filename, bool required)
        {
            var errors = new List<OperationError>();
            var guid = Guid.Empty;
            if (required && string.IsNullOrWhiteSpace(filename))
            {
                errors.Add(new OperationError("filename", "File name is required"));
                return errors;
            }

            // The whole filename must parse as a GUID, so a GUID followed by ".jpg" is rejected.
            if (!string.IsNullOrWhiteSpace(filename) && !Guid.TryParse(filename, out guid))
            {
                errors.Add(new OperationError("filename", "File name is invalid. Required format should be GUID parsable"));
            }
            return errors;
        }

        protected virtual IReadOnlyList<OperationError> ValidateCreationDate(string creationDate, bool required)
        {
            // A missing required date returns early with one error, so the format message is never
            // added for the same field.
            var errors = new List<OperationError>();
            if (required && string.IsNullOrWhiteSpace(creationDate))
            {
                errors.Add(new OperationError("creationdate", "Creation date is required"));
                return errors;
            }

            // Invariant culture is used so "/" and ":" match literally on every server.
            if (!string.IsNullOrWhiteSpace(creationDate) && !DateTime.TryParseExact(
                    creationDate,
                    dateFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var result))
            {
                // The message embeds dateFormat so the client sees the exact expected pattern.
                errors.Add(new OperationError("creationdate", $"Creation date is invalid. Required format is {dateFormat}"));
            }
            return errors;
        }
    }
}
