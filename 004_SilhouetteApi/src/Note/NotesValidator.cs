/*
 * Validates submitted notes against one or more attribute sets. Validate first rejects repeated
 * attribute type ids and fetches the anatomy variables once. For each set, it pairs the set's
 * types with the notes and, when the set has group validations or visibility expressions, builds a
 * variable dictionary from anatomy values and note values. Visibility expressions decide whether
 * each note is checked by the attribute validator or must be absent, and every group expression
 * must evaluate true. When a note cannot be turned into a variable, that note is first run through
 * the attribute validator, so its own validation error wins over the conversion failure.
 */
using log4net;
using Silhouette.Api.Assessment;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.Expression;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Note
{
    public class NotesValidator : INotesValidator
    {
        /// <summary>
        /// Used only to warn when a visibility expression fails to evaluate.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NotesValidator));
        private readonly Silhouette.Api.Assessment.IAttributeValidator attributeValidator;
        private readonly IAnatomyRepository anatomyRepository;
        private readonly IAttributeExpressionMapper attributeExpressionMapper;
        /// <summary>
        /// Used only when ImageCapture notes are measured while building the variable dictionary.
        /// </summary>
        private readonly Image.IMeasurementService measurementService;

        public NotesValidator(IAttributeValidator attributeValidator,
            IAnatomyRepository anatomyRepository,
            IAttributeExpressionMapper attributeExpressionMapper,
            Image.IMeasurementService measurementService)
        {
            this.attributeValidator = attributeValidator ?? throw new ArgumentNullException(nameof(attributeValidator));
            this.anatomyRepository = anatomyRepository ?? throw new ArgumentNullException(nameof(anatomyRepository));
            this.attributeExpressionMapper = attributeExpressionMapper ?? throw new ArgumentNullException(nameof(attributeExpressionMapper));
            this.measurementService = measurementService;
        }

        public void Validate(IReadOnlyCollection<NoteDto> notes, IReadOnlyCollection<AttributeSet> attributeSets, Guid? anatomyId = null)
        {
            // Duplicates are checked first. Otherwise GetValidationData's ToDictionary would fail
            // with a dictionary exception rather than a ValidationException.
            EnsureNoDuplicateValues(notes);

            // Get anatomy variables.
            var anatomyVariables = GetAnatomyVariables(anatomyId);

            // The anatomy variables are fetched once before the loop and reused for every set.
            // With no anatomyId, the list is empty.
            foreach (var attributeSet in attributeSets)
            {
                try
                {
                    // Get validation data.
                    var hasExpressions = HasExpressions(attributeSet);
                    // The validation data is rebuilt for each set, so a note whose type belongs to
                    // another set is ignored in this pass.
                    var validationData = NoteValidationData.GetValidationData(notes, attributeSet);
                    // A set without expressions never reads variables, so an empty dictionary
                    // skips note conversion and image measuring entirely.
                    var variables = hasExpressions
                        ? CreateVariableDictionary(validationData, anatomyVariables)
                        : new Dictionary<string, object>();

                    // Check notes are visible.
                    ValidateNotes(validationData, variables);

                    // Run group validations
                    RunGroupValidations(attributeSet, variables);
                }
                catch (NoteDataConversionException e)
                {
                    // If the failing note's value is invalid for its type, the attribute
                    // validator's exception propagates from here. Otherwise the original
                    // conversion exception is rethrown with its stack intact.
                    ValidateNote(e.Note);

                    throw;
                }
            }
        }

        /// <summary>
        /// Determines whether the attribute set has any group level validations or visibility expressions.
        /// </summary>
        /// <param name="attributeSet">The attribute set.</param>
        /// <returns><c>true</c> if the specified attribute set has group validations or visibility expressions; otherwise, <c>false</c>.</returns>
        private bool HasExpressions(AttributeSet attributeSet)
        {
            // Comparing with true makes a null Validations or AttributeTypes count as having no
            // expressions.
            return attributeSet.Validations?.Any() == true ||
                   attributeSet.AttributeTypes?.Any(attributeType => attributeType.HasVisibilityExpression) == true;
        }

        private IReadOnlyList<(string, string)> GetAnatomyVariables(Guid? anatomyId)
        {
            // Returns (variable name, uuid) pairs for the anatomy, or an empty list when no
            // anatomy is given.
            return anatomyId != null
                ? anatomyRepository.GetAnatomyVariables(anatomyId.Value)
                : Array.Empty<(string, string)>();
        }

        private void RunGroupValidations(AttributeSet attributeSet, Dictionary<string, object> variables)
        {
            // A null Validations list is treated as having no validations.
            var validations = attributeSet.Validations ?? Array.Empty<AttributeSetValidation>();
            foreach (var validation in validations)
            {
                // Each expression is evaluated against the shared variables. The first one that
                // evaluates false throws its own error message, and the remaining validations are
                // not run.
                var valid = Expression.Evaluate<bool>(validation.ValidationExpression, variables);
                if (!valid)
                {
                    throw new ValidationException(validation.ValidationErrorMessage);
                }
            }
        }

        private static void EnsureNoDuplicateValues(IReadOnlyCollection<NoteDto> notes)
        {
            var seenAttributeTypeIds = new HashSet<Guid>();
            foreach (var note in notes)
            {
                // HashSet.Add returns false for an id already seen. For example, two notes with
                // the same AttributeTypeId throw on the second one.
                if (!seenAttributeTypeIds.Add(note.AttributeTypeId))
                {
                    throw new ValidationException("Duplicate note values provided");
                }
            }
        }

        /// <summary>
        /// Validates the supplied notes against their attribute types.
        /// </summary>
        /// <param name="notesToValidate">The validate notes.</param>
        /// <param name="variables">The variables.</param>
        /// <exception cref="ValidationException">Note value provided for an information or invisible note.
        /// </exception>
        private void ValidateNotes(IReadOnlyCollection<NoteValidationData> notesToValidate,
            Dictionary<string, object> variables)
        {
            foreach (var note in notesToValidate)
            {
                // This runs before the visibility check, so an Information type that carries a
                // note is rejected whether it is visible or not.
                if (note.AttributeType.DataType == AttributeTypeDataType.Information && note.Note != null)
                {
                    throw new ValidationException($"Note value provided for information note. Attribute Name: '{note.AttributeType.Row.name}' Attribute Id: '{note.AttributeType.Id}'");
                }

                // A visible type goes to the attribute validator even when no note was supplied.
                // An invisible type passes only when no note was supplied.
                if (IsNoteVisible(note, variables))
                {
                    ValidateNote(note);
                }
                else if (note.Note != null)
                {
                    throw new ValidationException($"Note value provided for invisible note. Attribute Name: '{note.AttributeType.Row.name}' Attribute Id: '{note.AttributeType.Id}'");
                }
            }
        }

        private static bool IsNoteVisible(NoteValidationData note, Dictionary<string, object> variables)
        {
            if (!note.AttributeType.HasVisibilityExpression)
            {
                return true;
            }

            // An expression that throws is logged and the attribute is treated as visible, so its
            // note is validated rather than rejected.
            try
            {
                return Expression.Evaluate<bool>(note.AttributeType.VisibilityExpression, variables);
            }
            catch (Exception e)
            {
                Log.WarnFormat("Error evaluating visibility expression. Attribute will be treated as visible. Expression: '{0}'. Error: '{1}'.", note.AttributeType.VisibilityExpression, e.Message);
                return true;
            }
        }

        private void ValidateNote(NoteValidationData note)
        {
            // A missing note passes a null value, leaving the attribute validator to decide
            // whether an absent value is allowed.
            attributeValidator.ValidateAttribute(note.Note?.Value, note.AttributeType);
        }

        private Dictionary<string, object> CreateVariableDictionary(
            IReadOnlyList<NoteValidationData> notes, IReadOnlyList<(string VariableName, string Uuid)> anatomyVariables)
        {
            var variables = new Dictionary<string, object>();

            // Anatomy variables go in before the note variables. Dictionary.Add throws if two
            // anatomy variables share a name.
            foreach (var (variableName, uuid) in anatomyVariables)
            {
                variables.Add(variableName, uuid);
            }

            foreach (var note in notes)
            {
                // Any exception from mapping or measuring is wrapped with its note, including the
                // ValidationException for an image that cannot be measured. Validate catches the
                // wrapper and validates that note.
                try
                {
                    // For image capture types, the variables come from measuring the note's images
                    // rather than from its stored database value.
                    if (note.AttributeType.DataType == AttributeTypeDataType.ImageCapture)
                    {
                        AddImageCaptureNote(variables, note);
                        continue;
                    }

                    // Every other type passes its DatabaseValue, which is null when there is no
                    // note or no value.
                    attributeExpressionMapper.Add(variables,
                        note.AttributeType,
                        note.Note?.Value?.DatabaseValue);
                }
                catch (Exception e)
                {
                    throw new NoteDataConversionException(note, e);
                }
            }

            return variables;
        }

        private void AddImageCaptureNote(Dictionary<string, object> variables, NoteValidationData note)
        {
            var measurements = GetImageMeasurements(note);

            // Outlines and rulers from all measured images are flattened into single lists, and
            // null arrays count as empty. For example, two measured images with 2 and 1 outlines
            // give 3 outlines and a count of 2.
            var outlines = measurements
                .SelectMany(i => i.Outlines ?? Array.Empty<Processing.SurfaceModelling.OutlineMeasurementResult>())
                .Select(CreateOutline).ToList();

            var rulers = measurements
                .SelectMany(i => i.Rulers ?? Array.Empty<double>())
                .Select(CreateRuler).ToList();

            attributeExpressionMapper.AddImageCapture(variables, note.AttributeType, measurements.Count, outlines, rulers);
        }

        private List<ImageMeasurementResult> GetImageMeasurements(NoteValidationData note)
        {
            // With no note, value or images, the list is empty and AddImageCapture receives a
            // count of zero.
            var images = note.Note?.Value?.Images ?? Array.Empty<Image.Dtos.ImageDto>();
            var results = new List<ImageMeasurementResult>();
            foreach (var image in images)
            {
                // Only images still in the assessment are measured and counted; deleted or
                // portfolio images are skipped silently.
                if (image.State == AssessmentImageState.Assessment)
                {
                    var result = measurementService.MeasureImage(image.Id, image.Outlines, image.Rulers);
                    // A single failed measurement aborts the whole note with a ValidationException
                    // naming the attribute's variable.
                    if (!result.Success)
                    {
                        throw new ValidationException(note.AttributeType.VariableName, "Unable to measure image", null);
                    }

                    results.Add(result.Result);
                }
            }
            return results;
        }

        private static Outline CreateOutline(Processing.SurfaceModelling.OutlineMeasurementResult measuredOutline)
        {
            // The outline is created under Guid.Empty and filled only from the measured figures.
            var outline = Outline.CreateNew(Guid.Empty, measuredOutline.IsIsland);

            // An outline with positive area gets three points, all at 0,0. An outline with zero or
            // negative area keeps the points CreateNew gave it.
            if (measuredOutline.Area > 0)
            {
                outline.Points = new()
                {
                    new(0, 0),
                    new(0, 0),
                    new(0, 0),
                };
            }

            outline.Row.area = measuredOutline.Area;
            outline.Row.volume = measuredOutline.Volume;
            outline.Row.avgDepth = measuredOutline.MeanDepth;
            outline.Row.maxDepth = measuredOutline.MaxDepth;
            outline.Row.perimeter = measuredOutline.Perimeter;
            outline.Row.lengthAxis_length = measuredOutline.LengthAxisLength;
            outline.Row.widthAxis_length = measuredOutline.WidthAxisLength;

            // Axis locations are converted to bytes only when present. Otherwise, those row fields
            // keep their initial values.
            if (measuredOutline.LengthAxisLocation != null)
            {
                outline.Row.lengthAxis_location = DataAccess.Converter.GetBytesFromFloatPointList(measuredOutline.LengthAxisLocation);
            }
            if (measuredOutline.WidthAxisLocation != null)
            {
                outline.Row.widthAxis_location = DataAccess.Converter.GetBytesFromFloatPointList(measuredOutline.WidthAxisLocation);
            }

            return outline;
        }

        /// <summary>
        /// Creates a new ruler with the supplied length and both points at 0,0.
        /// </summary>
        /// <param name="length">The ruler value.</param>
        /// <returns>Ruler.</returns>
        private static Ruler CreateRuler(double length)
        {
            var ruler = Ruler.CreateNew(Guid.Empty);
            ruler.Points = new()
            {
                new(0, 0),
                new(0, 0),
            };

            ruler.SetLength(length);

            return ruler;
        }
    }
}
