/*
 * Builds an outbound integration message for one assessment. Get loads the assessment and the
 * definition version it was recorded against, then assembles an IntegrationAssessment from several
 * parts: linked orders, notes from its attributes, an optional wound state with its own notes, and
 * optional measurements for each image capture attribute. Notes from both sources go through the
 * same MapNoteField pair, so values are formatted the same way. Each measurement is converted from
 * its storage unit into the organisation's configured unit and given both a display string and a
 * plain numeric string. Linked orders and measurements are set to null, not to empty arrays, when
 * there is nothing to report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Config;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Keeps no per-call state beyond the injected dependencies, so each call to Get reads
    /// everything it needs afresh from the repositories, the loader and the calculator.
    /// </summary>
    public class IntegrationAssessmentService : IIntegrationAssessmentService
    {
        private readonly IApplicationSettings applicationSettings;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IOrderRepository orderRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public IntegrationAssessmentService(IApplicationSettings applicationSettings, IAssessmentRepository assessmentRepository,
            IOrderRepository orderRepository, IWoundRepository woundRepository, IMeasurementCalculator measurementCalculator,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            // Every dependency is required, so a null argument fails at construction rather than
            // later inside Get.
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public IOperationResult<IntegrationAssessment> Get(Guid id)
        {
            // A missing assessment is the only case this method reports as NotFound. Any other
            // absent piece further down is left null or empty in the result.
            var assessment = assessmentRepository.Get(id, false);
            if (assessment == null)
            {
                return OperationResult<IntegrationAssessment>.Error(OperationStatus.NotFound, $"Unknown assessment Id '{id}'.");
            }

            // The type data is loaded by the assessment's own type version, so attribute names and
            // definitions match the version the assessment was recorded with, not a later one.
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);
            // The wound attributes are fetched with the assessment Id as the series key and later
            // become the top-level notes.
            var woundAttributes = assessmentRepository.GetWoundAttributesBySeriesId(assessment.Id);
            // Materialised once because it is tested with Any and then enumerated again inside
            // GetMeasurements.
            var imageCaptureAttributeTypes = assessmentTypeData.GetImageCaptureAttributeTypes().ToList();

            // MessageDateTime records when this message was built, in UTC. Date keeps the
            // assessment's own offset, and TimeZoneId carries its zone. WoundId is null when the
            // assessment has no wound.
            var result = new IntegrationAssessment
            {
                MessageDateTime = DateTime.UtcNow,
                Id = assessment.Id,
                AssessmentTypeId = assessmentTypeData.AssessmentTypeVersion.AssessmentTypeId,
                DefinitionVersion = assessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
                AssessmentTypeName = assessmentTypeData.AssessmentTypeVersion.Name,
                Date = DateHelper.ToApiOffsetDateTime(assessment.Date),
                CreatedInUnitId = assessment.CreatedInUnitId,
                WoundId = assessment.HasWound ? assessment.WoundFk : (Guid?)null,
                TimeZoneId = assessment.Date.Zone.Id,
                PatientId = assessment.PatientId,
                LinkedOrders = GetLinkedOrders(assessment.Id)
            };

            result.Notes.AddRange(GetAssessmentNotes(woundAttributes, assessmentTypeData));

            if (assessment.HasWound)
            {
                // Looked up only for wound assessments. The result also stays null when the
                // repository holds no state for this wound and assessment.
                result.WoundState = GetWoundState(assessment.WoundFk, assessment.Id, assessmentTypeData);
            }

            if (imageCaptureAttributeTypes.Any())
            {
                // Skipped when the definition has no image capture attributes. Even when called,
                // the result can still be null if no attribute has any recorded value.
                result.Measurements = GetMeasurements(imageCaptureAttributeTypes, assessment.Id);
            }

            return OperationResult<IntegrationAssessment>.Ok(result);
        }

        /// <summary>
        /// Asks the calculator for summary values for each image capture attribute of this
        /// assessment and keeps only those that hold something. For example, two attributes, one
        /// with just an area and one with nothing at all, give a one-element array. If none
        /// qualify, the result is null.
        /// </summary>
        private Measurement[] GetMeasurements(IEnumerable<AttributeType> imageCaptureAttributeTypes, Guid assessmentId)
        {
            var measurements = new List<Measurement>();
            foreach (var attributeType in imageCaptureAttributeTypes)
            {
                var calculatedMeasurements = measurementCalculator.GetSummaryMeasurements(assessmentId, attributeType.Id);
                if (HasMeasurements(calculatedMeasurements))
                {
                    measurements.Add(GetMeasurement(calculatedMeasurements, attributeType));
                }
            }

            return measurements.Any() ? measurements.ToArray() : null;
        }

        /// <summary>
        /// An attribute counts as measured as soon as any single value is present. Null and empty
        /// Rulers or Axes are treated alike, and ZeroMeasurement alone is enough, so an explicitly
        /// zero-sized wound is still reported even though all its numbers are null.
        /// </summary>
        private static bool HasMeasurements(Measurements measurements)
        {
            if (measurements == null)
            {
                return false;
            }

            if (measurements.Area == null &&
                measurements.IslandArea == null &&
                measurements.Perimeter == null &&
                (measurements.Rulers == null || !measurements.Rulers.Any()) &&
                (measurements.Axes == null || !measurements.Axes.Any()) &&
                measurements.MaximumDepth == null &&
                measurements.AverageDepth == null &&
                measurements.Volume == null &&
                !measurements.ZeroMeasurement &&
                measurements.AreaReduction == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each stored value is converted from its storage unit into the organisation's display
        /// unit for that kind of measurement. Area and island area share AreaUnits, while
        /// perimeter, length, width and ruler share LengthUnits.
        /// </summary>
        private static Measurement GetMeasurement(Measurements measurements, AttributeType attributeType)
        {
            var result = new Measurement
            {
                AttributeTypeId = attributeType.Id,
                AttributeTypeName = attributeType.Name,
                AttributeTypeVariable = attributeType.VariableName
            };

            var organisationSettings = OrganisationSettings.Instance;

            result.Area = GetMeasurementValue(measurements.Area, organisationSettings.AreaUnits, MeasurementStorageUnits.Area);
            result.IslandArea = GetMeasurementValue(measurements.IslandArea, organisationSettings.AreaUnits, MeasurementStorageUnits.Area);
            result.Perimeter = GetMeasurementValue(measurements.Perimeter, organisationSettings.LengthUnits, MeasurementStorageUnits.Perimeter);
            result.MeanDepth = GetMeasurementValue(measurements.AverageDepth, organisationSettings.DepthUnits, MeasurementStorageUnits.Depth);
            result.MaxDepth = GetMeasurementValue(measurements.MaximumDepth, organisationSettings.DepthUnits, MeasurementStorageUnits.Depth);
            result.Volume = GetMeasurementValue(measurements.Volume, organisationSettings.VolumeUnits, MeasurementStorageUnits.Volume);
            result.AreaReduction = GetAreaReductionMeasurementValue(measurements);

            // Length and width are chosen in this order. A zero measurement gives 0 in length
            // units. Exactly one axis gives that axis's values. No axes, or two or more, give
            // null, which becomes a "-" display and an empty Value.
            if (measurements.ZeroMeasurement)
            {
                result.Length = GetMeasurementValue(0.0, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
                result.Width = GetMeasurementValue(0.0, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
            } else if (measurements.Axes is { Length: 1 })
            {
                result.Length = GetMeasurementValue(measurements.Axes[0].Length, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
                result.Width = GetMeasurementValue(measurements.Axes[0].Width, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
            }
            else
            {
                result.Length = GetMeasurementValue(null, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
                result.Width = GetMeasurementValue(null, organisationSettings.LengthUnits, MeasurementStorageUnits.Ruler);
            }

            // Follows the same rule as the axes: a ruler value is reported only when exactly one
            // ruler exists. Otherwise the display is "-".
            result.Ruler = GetMeasurementValue(measurements.Rulers is { Length: 1 } ? measurements.Rulers[0].Length : (double?)null,
                organisationSettings.LengthUnits, 
                MeasurementStorageUnits.Ruler);

            return result;
        }

        /// <summary>
        /// The unit is always "%". A baseline assessment reports Value "0" whatever AreaReduction
        /// holds. Otherwise both AreaReduction and DaysSinceBaseline are needed, and the value is
        /// formatted to one decimal place, for example 23.456 becomes "23.5". Anything else gives
        /// display "-" and an empty Value.
        /// </summary>
        private static MeasurementValue GetAreaReductionMeasurementValue(Measurements measurements)
        {
            if (measurements.IsBaseline)
            {
                return new MeasurementValue
                {
                    DisplayValue = MeasurementsHelper.GetFormattedAreaReductionString(measurements),
                    Unit = "%",
                    Value = "0"
                };
            }

            if (measurements.AreaReduction.HasValue && measurements.DaysSinceBaseline.HasValue)
            {
                return new MeasurementValue
                {
                    DisplayValue = MeasurementsHelper.GetFormattedAreaReductionString(measurements),
                    Unit = "%",
                    Value = $"{measurements.AreaReduction.Value:F1}"
                };
            }

            return new MeasurementValue
            {
                DisplayValue = "-",
                Unit = "%",
                Value = string.Empty
            };
        }

        /// <summary>
        /// Arguments go as raw value, storage unit, target unit. DisplayValue falls back to "-" and
        /// Value to an empty string when there is nothing to convert. Unit is filled even for
        /// missing values, because it depends only on the target unit.
        /// </summary>
        private static MeasurementValue GetMeasurementValue(double? rawValue, MeasurementUnit measurementUnit, MeasurementUnit measurementStorageUnits)
        {
            var displayValue = MeasurementUtilities.ConvertAndFormatMeasurement(rawValue, measurementStorageUnits, measurementUnit) ?? "-";
            var unit = MeasurementUtilities.MeasurementUnitString(measurementUnit);

            var convertedValue = MeasurementUtilities.ConvertUnits(rawValue, measurementStorageUnits, measurementUnit);
            var formatString = MeasurementUtilities.GetFormatString(measurementUnit);
            var value = convertedValue?.ToString(formatString) ?? string.Empty;

            return new MeasurementValue
            {
                DisplayValue = displayValue,
                Unit = unit,
                Value = value
            };
        }

        private WoundState GetWoundState(Guid woundId, Guid assessmentId, AssessmentTypeData assessmentTypeData)
        {
            // SingleOrDefault expects at most one state per wound and assessment. It throws
            // InvalidOperationException if the repository returns more than one, and gives null
            // when it returns none.
            var woundState = woundRepository.GetWoundStates(woundId, assessmentId, false)
                .SingleOrDefault();

            if (woundState == null)
            {
                return null;
            }

            var result = new WoundState
            {
                Date = DateHelper.ToApiOffsetDateTime(woundState.Date),
                TimeZoneId = woundState.Date.Zone.Id,
                Id = woundState.Id,
            };

            result.Notes.AddRange(GetWoundStateNotes(woundState, assessmentTypeData));

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty array when no orders reference the assessment.
        /// </summary>
        private LinkedOrder[] GetLinkedOrders(Guid assessmentId)
        {
            var orders = orderRepository.GetByAssessment(assessmentId);

            if (!orders.Any())
            {
                return null;
            }

            return orders.Select(order => new LinkedOrder
            {
                Id = order.Id,
                OrderId = order.OrderId,
                Status = order.Status
            }).ToArray();
        }

        /// <summary>
        /// Adds up to one note for the wound state's selected lookup first, named after the wound
        /// state attribute type and valued with the lookup's text. It is added only when the
        /// definition has that attribute type and one of its lookups matches. The state's other
        /// attributes follow. Any attribute whose type is not in this definition version is dropped
        /// without error.
        /// </summary>
        private IEnumerable<NoteField> GetWoundStateNotes(Silhouette.DataAccess.Domain.WoundState woundState, AssessmentTypeData assessmentTypeData)
        {
            var result = new List<NoteField>();
            var attributes = woundRepository.GetWoundStateAttributes(woundState.Id);
            var woundStateAttributeType = assessmentTypeData.GetWoundStateAttributeType();

            if (woundStateAttributeType != null)
            {
                var lookup = woundStateAttributeType.Lookups.FirstOrDefault(lookup => lookup.Id == woundState.AttributeLookupId);
                if (lookup != null)
                {
                    result.Add(MapNoteField(woundStateAttributeType, lookup.Text));
                }
            }

            foreach (var attribute in attributes)
            {
                if (assessmentTypeData.TryGetAttributeType(attribute.attributeTypeFk, out var attributeType))
                {
                    var noteField = MapNoteField(attributeType, attribute);
                    result.Add(noteField);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the repository's order and silently skips attributes whose type is not part of the
        /// loaded definition version.
        /// </summary>
        private List<NoteField> GetAssessmentNotes(IList<WoundAttribute> woundAttributes, AssessmentTypeData assessmentTypeData)
        {
            var result = new List<NoteField>();

            foreach (var attribute in woundAttributes)
            {
                if (assessmentTypeData.TryGetAttributeType(attribute.attributeTypeFk, out var attributeType))
                {
                    var noteField = MapNoteField(attributeType, attribute);
                    result.Add(noteField);
                }
            }

            return result;
        }

        private NoteField MapNoteField(AttributeType attributeType, IAttribute attribute)
        {
            // Rich text is passed through raw. Every other data type is formatted through the
            // attribute's FormatValue, using the type's Row and the configured date format.
            var value = attributeType.DataType == AttributeTypeDataType.RichText
                ? attribute.value
                : attribute.FormatValue(attributeType.Row, applicationSettings.DateFormat, true);

            return MapNoteField(attributeType, value);
        }

        /// <summary>
        /// The attribute type's MinValue and MaxValue are carried into MinLength and MaxLength. The
        /// value is always the already-formatted string supplied by the caller.
        /// </summary>
        private static NoteField MapNoteField(AttributeType attributeType, string value)
        {
            var noteField = new NoteField
            {
                AttributeTypeId = attributeType.Id,
                Name = attributeType.Name,
                Variable = attributeType.VariableName,
                Type = attributeType.DataType,
                IsRequired = attributeType.IsRequired,
                IsIdentifier = attributeType.IsIdentifier,
                MinLength = attributeType.MinValue,
                MaxLength = attributeType.MaxValue,
                Value = value
            };

            return noteField;
        }
    }
}
