/*
 * Checks one note value against the definition of its attribute type and throws
 * ValidationException at the first broken rule. ValidateAttribute is the entry point: it skips
 * headings and enforces required values. It sends image captures to ValidateImages, which compares
 * versions with the image repository and counts images against limits and rules. Other present
 * values then go through parse checks, range, step, lookup membership, unit access and the text
 * regex, in that order. The only shared state is the unit-access delegate and the image
 * repository, both set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NodaTime;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Note;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using static Silhouette.Api.Note.NoteValue;

namespace Silhouette.Api.Assessment
{
    public class AttributeValidator : IAttributeValidator
    {
        /// <summary>
        /// Unit checks go through this delegate, which the constructor builds around the
        /// authorization service, so the service itself is not kept in a field.
        /// </summary>
        private delegate bool UnitIdIsValidAndAccessable(Guid unitId);
        private readonly UnitIdIsValidAndAccessable unitValidator;

        private readonly IImageCaptureRepository imageCaptureRepository;

        public AttributeValidator(IAuthorizationService authorizationService, IImageCaptureRepository imageCaptureRepository)
        {
            if (authorizationService == null)
            {
                throw new ArgumentNullException(nameof(authorizationService));
            }
            // The lambda captures authorizationService and asks whether the caller may access the
            // given id as a ClinicalUnit resource.
            this.unitValidator = unitId => authorizationService.HasAccessToResource(ResourceType.ClinicalUnit, unitId);
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure throws, so a value that breaks
        /// several rules only reports the earliest one.
        /// </summary>
        public void ValidateAttribute(NoteValue noteValue, AttributeType attributeType)
        {
            // Heading attributes carry no data, so they are exempt from every check, including the
            // required check.
            if (attributeType.DataType == AttributeTypeDataType.Heading)
            {
                return;
            }

            // Runs before the image branch, so a required, visible image attribute with a null or
            // empty value fails here and never reaches ValidateImages.
            ValidateRequired(noteValue, attributeType);

            if (attributeType.DataType == AttributeTypeDataType.PatientImageCapture)
            {
                this.ValidateImages(noteValue, attributeType);
                return;
            }

            // A null or empty optional value passes without any further check.
            if (!(noteValue?.HasValue ?? false))
            {
                return;
            }

            // The type test uses the value's own Type, not the attribute's DataType, so this guard
            // also protects the parse calls in ValidateRange.
            if (noteValue.Type == AttributeTypeDataType.Integer && !IsValidInt(noteValue))
            {
                throw new ValidationException("The value of " + attributeType.Row.name + " must be a valid integer.");
            }

            if (noteValue.Type == AttributeTypeDataType.NumberWithTenthsPrecision && !IsValidDecimal(noteValue))
            {
                throw new ValidationException("The value of " + attributeType.Row.name + " must be a valid number.");
            }

            // Range runs after the parse checks, so the int.Parse and decimal.Parse calls inside
            // it get text that has already been accepted by TryParse.
            ValidateRange(noteValue, attributeType);

            // The step check applies only to numeric attributes that define a minimum, a maximum
            // and a step together.
            if (IsNumericTypeWithSelectRange(attributeType))
            {
                var value = noteValue.Match(
                    (s, t) => decimal.Parse(s),
                    NotSupported,
                    NotSupported,
                    NotSupported,
                    NotSupported,
                    NotSupported,
                    NotSupported);

                // The value must sit on the grid that starts at minValue. For example, with min 0
                // and step 0.5, 2.5 gives a remainder of 0 and passes, while 2.3 gives 0.3 and
                // throws.
                if ((value - (dynamic)attributeType.Row.minValue.Value) % attributeType.Row.step.Value != 0)
                {
                    throw new ValidationException($"{attributeType.Row.name} must be a multiple of {attributeType.Row.step.Value} starting from {attributeType.Row.minValue.Value}");
                }
            }

            // For select-list types, every chosen entry must match a lookup's text, and
            // LookupsContainValue decides single or multi selection from the value's type.
            if (attributeType.DataType.IsSelectList() && !LookupsContainValue(noteValue, attributeType.Lookups))
            {
                throw new ValidationException("The value provided for " + attributeType.Row.name + " is not in the list of valid inputs.");
            }

            // A unit value must parse as a Guid that the current caller can access.
            if (attributeType.DataType == AttributeTypeDataType.MedicalosUnit && !IsValidUnit(noteValue))
            {
                throw new ValidationException("The value of " + attributeType.Row.name + " must be a valid unit.");
            }

            // Only ShortText values that have a regex configured are matched, and leading and
            // trailing whitespace is trimmed before matching.
            if (attributeType.DataType == AttributeTypeDataType.ShortText && !string.IsNullOrEmpty(attributeType.Row.validationRegex))
            {
                try
                {
                    // Matching uses ECMAScript semantics with a 25-second timeout.
                    if( !Regex.IsMatch(noteValue.DatabaseValue.Trim(), attributeType.Row.validationRegex, RegexOptions.ECMAScript, new TimeSpan(0, 0, 0, 25)))
                    {
                        throw new ValidationException("The value of " + attributeType.Row.name + " does not meet validation rule");
                    }
                }
                catch (RegexMatchTimeoutException)
                {
                    // A match that times out is reported as a failed rule, not as a server error.
                    throw new ValidationException("The value of " + attributeType.Row.name + " does not meet validation rule");
                }
            }
        }

        /// <summary>
        /// Returns false when the value is not of the unit type or is not a Guid, and otherwise
        /// defers to the authorization delegate.
        /// </summary>
        private bool IsValidUnit(NoteValue noteValue)
        {
            if (noteValue.Type != AttributeTypeDataType.MedicalosUnit)
            {
                return false;
            }

            if (!Guid.TryParse(noteValue.DatabaseValue, out var unitId))
            {
                return false;
            }

            return unitValidator(unitId);
        }

        /// <summary>
        /// Returns false for a value of another type and true for empty text. Anything else must
        /// parse as an Int32, so "12" passes and "12.5" or a number above Int32 range fails.
        /// </summary>
        private static bool IsValidInt(NoteValue noteValue)
        {
            if (noteValue.Type != AttributeTypeDataType.Integer)
            {
                return false;
            }

            var patientDataValue = noteValue.DatabaseValue;

            if (string.IsNullOrEmpty(patientDataValue))
            {
                return true;
            }

            return int.TryParse(patientDataValue, out _);
        }

        private static bool IsValidDecimal(NoteValue noteValue)
        {
            if (noteValue.Type != AttributeTypeDataType.NumberWithTenthsPrecision)
            {
                return false;
            }

            var patientDataValue = noteValue.DatabaseValue;

            if (string.IsNullOrEmpty(patientDataValue))
            {
                return true;
            }

            return decimal.TryParse(patientDataValue, out _);
        }

        private static bool IsNumericType(AttributeType attType)
        {
            return attType.DataType == AttributeTypeDataType.Integer ||
                   attType.DataType == AttributeTypeDataType.NumberWithTenthsPrecision;
        }

        /// <summary>
        /// All three of min, max and step must be set; if any one is missing, the step check is
        /// skipped.
        /// </summary>
        private static bool IsNumericTypeWithSelectRange(AttributeType attType)
        {
            if (IsNumericType(attType) && attType.Row.minValue.HasValue && attType.Row.maxValue.HasValue && attType.Row.step.HasValue)
            {
                return true;
            }

            return false;
        }

        private static void ValidateRequired(NoteValue noteValue, AttributeType attributeType)
        {
            var isSystemGeneratedValue = attributeType.AttributeTypeKey == PatientAttributeTypes.PatientId &&
                                         attributeType.IsIdAutoGenerated;

            // Hidden attributes are never required, whatever their isRequired flag says.
            if (attributeType.Row.isRequired && attributeType.Row.isVisible && !isSystemGeneratedValue)
            {
                if (noteValue == null || !noteValue.HasValue)
                {
                    throw new ValidationException("A value is required for " + attributeType.Row.name);
                }
            }
        }

        /// <summary>
        /// Only the string arm of Match is handled; the other arms go to NotSupported. The boolean
        /// result travels back through dynamic.
        /// </summary>
        private bool LookupsContainValue(NoteValue noteValue, IReadOnlyList<AttributeLookup> lookups)
        {
            dynamic valueToSave = noteValue.Match(
                (s, t) =>
                {
                    switch (t)
                    {
                        case AttributeTypeDataType.LookupList:
                            return ValidateLookupIsPresent(lookups, s);
                        case AttributeTypeDataType.LookupMultiList:
                            // Multi-select values are stored joined by ';', so "Red;;blue" becomes
                            // three entries, and the empty middle entry is skipped later.
                            var patientDataValue = s.Split(';');
                            return ValidateLookupIsPresent(lookups, patientDataValue);
                        // A select-list attribute whose value is a string of another type is
                        // rejected here instead of returning false.
                        default: throw new ValidationException("Invalid data type found.");
                    }
                },
                NotSupported,
                NotSupported,
                NotSupported,
                NotSupported,
                NotSupported,
                NotSupported);

            return valueToSave;
        }

        /// <summary>
        /// With no values this returns true. With values but no lookups it returns false. Otherwise
        /// each non-empty value needs at least one lookup whose text matches, ignoring case.
        /// </summary>
        private bool ValidateLookupIsPresent(IReadOnlyList<AttributeLookup> lookups, params string[] values)
        {
            if (!values.Any())
            {
                return true;
            }

            if (lookups == null || !lookups.Any())
            {
                return false;
            }

            foreach (var value in values.Where(s => !string.IsNullOrEmpty(s)))
            {
                var valueLookups = lookups.Where(look => string.Equals(value, look.Text, StringComparison.OrdinalIgnoreCase)).ToList();

                // Deleted lookups must already be filtered out by the caller, so matching one is
                // treated as a broken invariant, not a user error.
                if (valueLookups.Any(x => x.Row.isDeleted))
                {
                    throw new InvalidOperationException("Deleted lookups should have been removed from the lookup list");
                }

                if (!valueLookups.Any())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Numbers are compared by value, ShortText by character count, and image or document
        /// arrays by element count. Any other string type becomes zero.
        /// </summary>
        private static void ValidateRange(NoteValue noteValue, AttributeType attributeType)
        {
            if (!attributeType.Row.minValue.HasValue && !attributeType.Row.maxValue.HasValue)
            {
                return;
            }

            var message = string.Empty;
            var minValueToValidate = attributeType.Row.minValue;
            var maxValueToValidate = attributeType.Row.maxValue;

            // For example, ShortText "abc" with min 5 and max 10 becomes 3, which fails with "Text
            // must be between 5 and 10 characters long."
            decimal valueToValidate = Convert.ToDecimal(noteValue.Match(
            (s, t) =>
                {
                    switch (t)
                    {
                        case AttributeTypeDataType.Integer:
                            return int.Parse(s);
                        case AttributeTypeDataType.NumberWithTenthsPrecision:
                            return decimal.Parse(s);
                        default: break;
                    }

                    if (t == AttributeTypeDataType.ShortText)
                    {
                        return s.Length;
                    }

                    return decimal.Zero;
                },
                NotSupported,
                NotSupported,
                (images, t) => images.Length,
                (documents, t) => documents.Length,
                NotSupported,
                NotSupported));

            var valid = true;

            // Only one of the three min/max branches can match, so message is always set whenever
            // valid becomes false.
            if (minValueToValidate.HasValue && maxValueToValidate.HasValue)
            {
                if (valueToValidate < minValueToValidate.Value || valueToValidate > maxValueToValidate.Value)
                {
                    valid = false;
                }

                // The wording depends on the attribute's numeric type, so every non-numeric
                // attribute gets the "Text" phrasing.
                if (IsNumericType(attributeType))
                {
                    message = minValueToValidate == maxValueToValidate
                        ? $"Value must be {minValueToValidate}."
                        : $"Value must be between {minValueToValidate} and {maxValueToValidate}.";
                }
                else
                {
                    message = minValueToValidate == maxValueToValidate
                        ? $"Text must be {minValueToValidate} characters long."
                        : $"Text must be between {minValueToValidate} and {maxValueToValidate} characters long.";
                }
            }

            if (minValueToValidate.HasValue && !maxValueToValidate.HasValue)
            {
                if (valueToValidate < minValueToValidate.Value)
                {
                    valid = false;
                }

                if (IsNumericType(attributeType))
                {
                    message = $"Value must be at least {minValueToValidate}.";
                }
                else
                {
                    message = $"Text must be at least {minValueToValidate} characters long.";
                }
            }

            if (!minValueToValidate.HasValue && maxValueToValidate.HasValue)
            {
                if (valueToValidate > maxValueToValidate.Value)
                {
                    valid = false;
                }

                if (IsNumericType(attributeType))
                {
                    message = $"Value cannot be greater than {maxValueToValidate}.";
                }
                else
                {
                    message = $"Text cannot be longer than {maxValueToValidate} characters.";
                }
            }

            if (!valid)
            {
                throw new ValidationException(message);
            }
        }

        /// <summary>
        /// Only images in the Assessment state count. Those images are checked first for stale
        /// versions, then against the min/max counts, then against each per-image capture rule.
        /// </summary>
        private void ValidateImages(NoteValue noteValue, AttributeType attributeType)
        {
            // A null note value counts as zero images, so an optional empty capture still reaches
            // the version and count logic.
            var images = noteValue?.Images ?? new ImageDto[0];
            var toAssignImages = images.Where(image => image.State == AssessmentImageState.Assessment).ToArray();
            var imageIds = toAssignImages.Select(x => x.Id).ToArray();

            // The repository is called even when imageIds is empty.
            var dbImages = this.imageCaptureRepository.GetByIds(imageIds);

            // Images without a version are skipped. For the rest, a missing database record counts
            // as a mismatch, because its version reads as null.
            var versionMismatch = toAssignImages
                .Where(img => img.Version != null)
                .Where(img => img.Version != dbImages.FirstOrDefault(dbImg => dbImg.Id == img.Id)?.Version)
                .Select(x => x.Id)
                .ToArray();

            // The exception carries the attribute id and the mismatched image ids, so the caller
            // can point at the exact images.
            if (versionMismatch.Any())
            {
                string verb = versionMismatch.Length == 1 ? " has" : "s have";
                throw new ValidationException(
                    attributeType.Id.ToString(),
                    $"Image{verb} been edited or assigned by another user. Please refresh or remove it from your assessment.",
                    versionMismatch);
            }

            // Count limits and capture rules apply only when the attribute is required or at least
            // one image is being assigned.
            if (!attributeType.Row.isRequired && !toAssignImages.Any())
            {
                return;
            }

            // With equal limits the message uses minPlural; a range message uses maxPlural. For
            // example, min 1 and max 3 with 4 images gives "Please capture 1 to 3 images."
            var minPlural = attributeType.Row.minValue.HasValue && attributeType.Row.minValue.Value > 1
                ? "s"
                : string.Empty;
            var maxPlural = attributeType.Row.maxValue.HasValue && attributeType.Row.maxValue.Value > 1
                ? "s"
                : string.Empty;

            if (attributeType.Row.minValue.HasValue && attributeType.Row.maxValue.HasValue
                && (toAssignImages.Length < attributeType.Row.minValue.Value || toAssignImages.Length > attributeType.Row.maxValue.Value))
            {
                throw new ValidationException(
                    attributeType.Row.minValue.Value == attributeType.Row.maxValue.Value
                        ? $"Please capture {attributeType.Row.minValue.Value} image{minPlural}."
                        : $"Please capture {attributeType.Row.minValue.Value} to {attributeType.Row.maxValue.Value} image{maxPlural}.");
            }

            if (attributeType.Row.minValue.HasValue && !attributeType.Row.maxValue.HasValue && toAssignImages.Length < attributeType.Row.minValue.Value)
            {
                throw new ValidationException($"Please capture at least {attributeType.Row.minValue.Value} image{minPlural}.");
            }

            if (!attributeType.Row.minValue.HasValue && attributeType.Row.maxValue.HasValue && toAssignImages.Length > attributeType.Row.maxValue.Value)
            {
                throw new ValidationException($"Please do not capture more more than {attributeType.Row.maxValue.Value} image{maxPlural}.");
            }

            var imageCaptureValidations = attributeType.ImageCaptureValidations != null &&
                                          attributeType.ImageCaptureValidations.Any();
            if (imageCaptureValidations)
            {
                // Every image starts as unmatched and is removed once it fits any rule, so one
                // image can count toward several rules.
                var unmatchedImageIds = new HashSet<Guid>(toAssignImages.Select(i => i.Id));

                foreach (var validationRule in attributeType.ImageCaptureValidations)
                {
                    // A missing upper bound means unlimited, and a missing lower bound means zero.
                    var maxOutlines = validationRule.Row.outlineMax.GetValueOrDefault(int.MaxValue);
                    var minOutlines = validationRule.Row.outlineMin.GetValueOrDefault();
                    var minRulers = validationRule.Row.rulerMin.GetValueOrDefault();
                    var maxRulers = validationRule.Row.rulerMax.GetValueOrDefault(int.MaxValue);

                    // An image matches a rule only when both its outline count and its ruler count
                    // fall inside that rule's bounds.
                    var matched = toAssignImages.Where(ic => ic.Outlines.Length >= minOutlines && ic.Outlines.Length <= maxOutlines && ic.Rulers.Length >= minRulers && ic.Rulers.Length <= maxRulers).ToList();

                    // imageMax and imageMin limit how many images fit this particular rule, not
                    // the total number of images.
                    if (validationRule.Row.imageMax != null && matched.Count > validationRule.Row.imageMax)
                    {
                        throw new ValidationException("One or more validation rules have been violated");
                    }

                    if (validationRule.Row.imageMin != null && matched.Count < validationRule.Row.imageMin)
                    {
                        throw new ValidationException("One or more validation rules have been violated");
                    }

                    foreach (var m in matched)
                    {
                        unmatchedImageIds.Remove(m.Id);
                    }
                }

                // For example, an image with two outlines and no rulers fails against rules
                // "exactly one outline" and "at least one ruler", because it matches neither.
                if (unmatchedImageIds.Count > 0)
                {
                    throw new ValidationException("All images must match at least one of the validation rows.");
                }
            }
        }
    }
}
