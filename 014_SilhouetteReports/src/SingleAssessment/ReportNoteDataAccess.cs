using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using NodaTime;
using Silhouette.Common;
using Silhouette.Common.Expression;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.Framework.Graphs;
using Silhouette.Reports.SingleAssessment.Model;
using Silhouette.Shared.Settings;

namespace Silhouette.Reports.SingleAssessment
{
    /// <summary>
    /// Data access implementation for Report Notes.
    /// </summary>
    public partial class ReportNoteDataAccess : IReportNoteDataAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportNoteDataAccess));

        private readonly IPatientToPatientAttributeMapper patientToPatientAttributeMapper;
        private readonly IWoundRepository woundRepository;
        private readonly IOrderRepository orderRepository;
        private readonly IEncounterRepository encounterRepository;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAnatomyRepository anatomyRepository;
        private readonly IAttributeExpressionMapper attributeExpressionMapper;

        /// <summary>
        /// Per-instance caches that are never cleared, so one instance serves one report run. They
        /// are plain Dictionaries with no locking, so an instance must not be shared across
        /// threads. This key is (series id, attribute type key).
        /// </summary>
        private readonly Dictionary<Tuple<Guid, Guid>, Series[]> allMeasurementSeries = new Dictionary<Tuple<Guid, Guid>, Series[]>();
        /// <summary>
        /// Per-image measurement cache keyed by image capture id. It holds only the outlines and
        /// rulers that belong to that capture.
        /// </summary>
        private readonly Dictionary<Guid, MeasurementsContainer> measurementsByImage = new Dictionary<Guid, MeasurementsContainer>();
        /// <summary>
        /// Per-note summary cache keyed by (series id, attribute type id). Each note in a series is
        /// measured only once.
        /// </summary>
        private readonly Dictionary<Tuple<Guid, Guid>, MeasurementsContainer> measurementsByAttribute = new Dictionary<Tuple<Guid, Guid>, MeasurementsContainer>();
        /// <summary>
        /// Cache keyed by wound attribute id. It is shared by the visibility variables and by
        /// AddImageDataToNote, so each attribute's captures, outlines and rulers are read from the
        /// database once.
        /// </summary>
        private readonly Dictionary<Guid, ImageNoteData> imageDataByNote = new Dictionary<Guid, ImageNoteData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNoteDataAccess"/> class.
        /// </summary>
        /// <param name="patientToPatientAttributeMapper"> Patient to patient attribute mapper.</param>
        /// <param name="woundRepository"> The wound repository. </param>
        /// <param name="orderRepository"> The order repository. </param>
        /// <param name="encounterRepository"> The encounter repository. </param>
        /// <param name="measurementCalculator"> The measurement calculator. </param>
        /// <param name="assessmentRepository"> The assessment repository. </param>
        /// <param name="assessmentTypeDataLoader"> The assessment type data loader. </param>
        /// <param name="anatomyRepository"> The anatomy repository. </param>
        /// <param name="attributeExpressionMapper"> The attribute expression mapper. </param>
        public ReportNoteDataAccess(
            IPatientToPatientAttributeMapper patientToPatientAttributeMapper,
            IWoundRepository woundRepository,
            IOrderRepository orderRepository,
            IEncounterRepository encounterRepository,
            IMeasurementCalculator measurementCalculator,
            IAssessmentRepository assessmentRepository,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IAnatomyRepository anatomyRepository,
            IAttributeExpressionMapper attributeExpressionMapper)
        {
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.anatomyRepository = anatomyRepository ?? throw new ArgumentNullException(nameof(anatomyRepository));
            this.attributeExpressionMapper = attributeExpressionMapper ?? throw new ArgumentNullException(nameof(attributeExpressionMapper));
            this.patientToPatientAttributeMapper = patientToPatientAttributeMapper ?? throw new ArgumentNullException(nameof(patientToPatientAttributeMapper));
        }

        /// <summary>
        /// Get the Assessment Notes for the supplied series.
        /// </summary>
        /// <param name="series"> The series. </param>
        /// <param name="assessmentTimeZone"> The assessment time zone. </param>
        /// <returns>
        /// A <see cref="ReportNoteSet"/> array.
        /// </returns>
        public ReportNoteSet[] GetAssessmentNotes(Series series, DateTimeZone assessmentTimeZone)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            // Wound state sets are excluded here because they are reported separately by
            // GetWoundNotes.
            List<WoundAttribute> attributeValues = WoundAttribute.SelectBySeries(series.Id);

            AssessmentTypeData data = this.assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);
            bool fullNotes = data.AssessmentTypeVersion.IsAllNotesIncluded;

            List<ReportNoteSet> result = this.GetAttributeData(
                series,
                assessmentTimeZone,
                data.GetAttributeSetsExcludingWoundState().ToList(),
                attributeValues,
                OrganisationSettings.Instance.DateFormat,
                fullNotes);

            return result.ToArray();
        }

        /// <summary>
        /// Get the Patient Notes for the supplied Assessment.
        /// </summary>
        /// <param name="patient"> The assessment's patient. </param>
        /// <param name="assessmentTimeZone"> The assessment's time zone. </param>
        /// <param name="filter">Optional filter to filter the AssessmentTypeVersions to return.</param>
        /// <returns>
        /// A <see cref="ReportNoteSet"/> array.
        /// </returns>
        public ReportNoteSet[] GetPatientNotes(Patient patient, DateTimeZone assessmentTimeZone, Func<AssessmentTypeVersion, bool> filter = null)
        {
            if (patient == null)
            { 
                throw new ArgumentNullException(nameof(patient));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            if (filter == null)
            {
                // With no filter, every current or active patient note version is included.
                filter = _ => { return true; };
            }

            var customAssessmentTypeVersions = this.assessmentRepository.GetCurrentOrActivePatientNoteAssessmentTypeVersions(patient.Id).Where(filter);

            // Added annotated flag here for backwards compatibility with previously saved config data so default is full notes.
            var allNotesFlagDict = customAssessmentTypeVersions.ToDictionary(type => type.AssessmentTypeId, type => type.IsAllNotesIncluded);

            string dateFormat = OrganisationSettings.Instance.DateFormat;
            var allSets = new List<AttributeSet>();
            var allAttributeTypes = new List<AttributeType>();
            // customAssessmentTypeVersions is a lazy Where over the repository result. The filter
            // runs again on each enumeration, here and in ToDictionary above.
            foreach (var type in customAssessmentTypeVersions)
            {
                AssessmentTypeData data = this.assessmentTypeDataLoader.Get(type.Id);
                foreach (AttributeSet set in data.Sets)
                {
                    // Sets shared by several assessment types are added once. Their attribute
                    // types are collected only on first sight, so the lookup below sees each set's
                    // types once.
                    if (!allSets.Exists(x => set.Id == x.Id))
                    {
                        allSets.Add(set);
                        allAttributeTypes.AddRange(set.AttributeTypes);
                    }
                }
            }

            PatientNote patientNote = PatientNote.SelectByPatientAndAssessmentType(patient.Id, PatientDetailsIds.DetailsAssessmentTypeId);

            List<PatientAttribute> measurementPatientAttributes = this.patientToPatientAttributeMapper
                .MapPatientToAttributes(patient, patientNote)
                .Select(PatientAttribute.Load)
                .ToList();

            // Stored patient attributes and mapper-derived measurement attributes are merged.
            // Nulls are dropped, as are values whose type is unknown to these sets, hidden, or of
            // a data type excluded from output.
            List<PatientAttribute> attributeValues = Patient.GetPatientAttributes(patient.Id)
                .Concat(measurementPatientAttributes)
                .Where(
                    x =>
                        x != null &&
                        allAttributeTypes.FirstOrDefault(attributeType => attributeType.Id == x.attributeTypeFk) is { IsVisible: true } attributeType &&
                        attributeType.DataType.IncludeInOutput())
                .ToList();

            List<ReportNoteSet> result = this.GetAttributeData(
                null,
                assessmentTimeZone,
                allSets,
                attributeValues,
                dateFormat,
                true,
                true,
                allNotesFlagDict: allNotesFlagDict);

            return result.ToArray();
        }

        /// <summary>
        /// Get the Wound Notes for the supplied series.
        /// </summary>
        /// <param name="woundId"> The wound ID. </param>
        /// <param name="series"> The series. </param>
        /// <param name="assessmentTimeZone"> The assessment's time zone. </param>
        /// <returns>
        /// A <see cref="ReportNoteSet"/> array.
        /// </returns>
        public ReportNoteSet[] GetWoundNotes(Guid woundId, Series series, DateTimeZone assessmentTimeZone)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            // SingleOrDefault throws if the series has more than one non-deleted wound state for
            // this wound. When there is none, an empty result is returned.
            WoundState woundState = this.woundRepository.GetWoundStates(woundId, series.Id, includeDeleted: false).SingleOrDefault();
            if (woundState == null)
            {
                return new ReportNoteSet[0];
            }

            AssessmentTypeData data = this.assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);
            bool fullNotes = data.AssessmentTypeVersion.IsAllNotesIncluded;

            List<WoundStateAttribute> valueRows = this.woundRepository.GetWoundStateAttributes(woundState.Id);

            var lookup = data.GetWoundStateAttributeLookup(woundState.AttributeLookupId);
            var attributeType = data.GetWoundStateAttributeType();
            // The wound state's lookup text is added as a synthetic attribute value, so the state
            // label prints alongside the other wound state notes. It is added to the list in
            // memory only.
            WoundStateAttribute label = WoundStateAttribute.CreateNew(attributeType.Id, woundState.Id, lookup.Text);
            valueRows.Add(label);

            var allSets = new List<AttributeSet> { data.GetWoundStateAttributeSet() };

            List<ReportNoteSet> result = this.GetAttributeData(
                null,
                assessmentTimeZone,
                allSets,
                valueRows,
                OrganisationSettings.Instance.DateFormat,
                fullNotes,
                true,
                woundState.WoundId);

            return result.ToArray();
        }

        /// <summary>
        /// Gets the report order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="assessmentTimeZone"> The assessment's time zone. </param>
        /// <returns>The <see cref="ReportOrder"/>.</returns>
        public ReportOrder GetReportOrder(Order order, DateTimeZone assessmentTimeZone)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            AssessmentTypeData assessmentTypeData = this.assessmentTypeDataLoader.Get(order.AssessmentTypeVersionId);

            bool fullNotes = assessmentTypeData.AssessmentTypeVersion.IsAllNotesIncluded;

            // Order-specific attribute types are dropped from the values, as are values whose type
            // is not in this assessment type version.
            List<OrderAttribute> values = this.orderRepository.GetAttributes(order.Id, includeDeleted: false)
                .Where(attribute => assessmentTypeData.TryGetAttributeType(attribute.attributeTypeFk, out var attributeType) && !OrderAttributeTypes.OrderAttributeTypeKeys.Contains(attributeType.AttributeTypeKey)).ToList();

            var result = new ReportOrder
            {
                OrderId = order.OrderId,
                Description = order.Description,
                Status = order.Status,
                ScheduledDate = order.Row.scheduledDateUtc.ToInstantFromUtc().InZone(assessmentTimeZone).ToDateTimeUnspecified(),
                MaxAssessments = order.MaxAssessments
            };

            result.Notes = this.GetAttributeData(
                null,
                assessmentTimeZone,
                assessmentTypeData.Sets,
                values, 
                OrganisationSettings.Instance.DateFormat, 
                fullNotes);

            foreach (ReportNoteSet noteSet in result.Notes)
            {
                // Notes for order-specific keys are stripped again after building. Notes whose
                // type cannot be resolved are kept.
                noteSet.Data = noteSet.Data.Where(note => !assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType)
                        || !OrderAttributeTypes.OrderAttributeTypeKeys.Contains(attributeType
                            .AttributeTypeKey)).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Gets the report encounter.
        /// </summary>
        /// <param name="encounter">The encounter.</param>
        /// <param name="assessmentTimeZone"> The assessment's time zone. </param>
        /// <returns>The <see cref="ReportEncounter"/>.</returns>
        public ReportEncounter GetReportEncounter(Encounter encounter, DateTimeZone assessmentTimeZone)
        {
            if (encounter == null)
            {
                throw new ArgumentNullException(nameof(encounter));
            }

            if (assessmentTimeZone == null)
            {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            AssessmentTypeData assessmentTypeData = this.assessmentTypeDataLoader.Get(encounter.AssessmentTypeVersionId);

            bool fullNotes = assessmentTypeData.AssessmentTypeVersion.IsAllNotesIncluded;

            AttributeType encounterDomainIdAttributeType = assessmentTypeData.GetEncounterDomainIdAttributeType();
            // Every encounter assessment type must define a domain id attribute, because its name
            // becomes the encounter id label.
            if (encounterDomainIdAttributeType == null)
            {
                throw new ApplicationException(string.Format("Unable to find encounter domain id attribute type for AssessmentTypeVersion {0}", encounter.AssessmentTypeVersionId));
            }

            List<EncounterAttribute> values = this.encounterRepository.GetAttributes(encounter.Id, includeDeleted: false);

            var result = new ReportEncounter
            {
                EncounterId = encounter.EncounterId,
                EncounterIdLabel = encounterDomainIdAttributeType.Name
            };

            result.Notes = this.GetAttributeData(
                null,
                assessmentTimeZone,
                assessmentTypeData.Sets,
                values, 
                OrganisationSettings.Instance.DateFormat, 
                fullNotes);

            foreach (ReportNoteSet noteSet in result.Notes)
            {
                // The domain id is shown as EncounterId, so it is removed from the notes to avoid
                // printing it twice.
                noteSet.Data = noteSet.Data.Where(note => note.AttributeTypeId != encounterDomainIdAttributeType.Id).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Gets the assessment signature.
        /// </summary>
        /// <param name="seriesId">The series ID.</param>
        /// <returns>The <see cref="AssessmentSignature"/>.</returns>
        public AssessmentSignature GetAssessmentSignature(Guid seriesId)
        {
            return this.assessmentRepository.GetAssessmentSignature(seriesId);
        }

        /// <summary>
        ///  Determines whether or not all notes should be included
        /// </summary>
        /// <param name="assessmentTypeId"> The assessment type ID.</param>
        /// <param name="allNotesFlagDict"> The dictionary that contains a flag of do enable full notes for each assessment type.</param>
        /// <returns> Bool value of whether or not to include all attributes in notes</returns>
        private bool GetFullNotesFlag(Guid assessmentTypeId, IDictionary<Guid, bool> allNotesFlagDict = null)
        {
            // The default is true, so a missing dictionary means full notes. When a dictionary is
            // given but lacks the key, TryGetValue sets the out value to false, so full notes are
            // then turned off.
            bool fullNotes = true;

            if (allNotesFlagDict != null)
            {
                allNotesFlagDict.TryGetValue(assessmentTypeId, out fullNotes);
            }

            return fullNotes;
        }

        /// <summary>
        /// Determines whether the note should be visible or not.
        /// </summary>
        /// <param name="visibilityExpression"> The visibility expression.</param>
        /// <param name="variables"> The variables for the expression.</param>
        /// <returns> A bool value of whether the note should be visible.</returns>
        private static bool IsNoteVisible(string visibilityExpression, Dictionary<string, object> variables)
        {
            // Attributes without visibility expressions are visible.
            if (string.IsNullOrEmpty(visibilityExpression))
            {
                return true;
            }

            // Any evaluation error, including a non-bool result, makes the note visible. Broken
            // expressions therefore show data rather than hide it.
            try
            {
                return Expression.Evaluate<bool>(visibilityExpression, variables);
            }
            catch (Exception ex)
            {
                // If something breaks while evaluating visibility expressions,
                // log a warning and treat the attribute as visible to not lose data
                Log.WarnFormat(
                    "Error evaluating visibility expression. Attribute will be treated as visible. Expression: '{0}'. Error: '{1}'. ",
                    visibilityExpression,
                    ex.Message);

                return true;
            }
        }

        /// <summary>
        /// Gets the expression variables for the selected notes.
        /// </summary>
        /// <param name="attributeSetId"> The identifier of the set the notes belong to.</param>
        /// <param name="attributeTypes"> All attribute types used in the note expressions.</param>
        /// <param name="attributeValues"> All attribute values for the notes that need to be included.</param>
        /// <returns> A dictionary containing the variablename:value.</returns>
        private Dictionary<string, object> GetNotesAsVariables<T>(Guid attributeSetId, List<AttributeType> attributeTypes, List<T> attributeValues)
            where T: IAttribute
        {
            var result = new Dictionary<string, object>();

            foreach (AttributeType attributeType in attributeTypes)
            {
                // SingleOrDefault throws if two values share an attribute type. Callers must pass
                // at most one value per type.
                T attribute = attributeValues.SingleOrDefault(av => av.attributeTypeFk == attributeType.Id);

                // Image capture attributes expose their capture count and marks to expressions
                // instead of a raw value. A missing attribute is added with a count of 0 and null
                // marks, so expressions that name it can still be evaluated.
                if (attributeType.DataType == AttributeTypeDataType.ImageCapture)
                {
                    var imageData = attribute != null
                        ? this.GetImageNoteData(attribute.id)
                        : null;

                    this.attributeExpressionMapper.AddImageCapture(
                        result,
                        attributeType,
                        imageData?.ImageCaptures.Count ?? 0,
                        imageData?.Outlines,
                        imageData?.Rulers);
                }
                else
                {
                    this.attributeExpressionMapper.Add(result, attributeType, attribute?.value);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a report note from a given value.
        /// </summary>
        /// <param name="attributeType"> The attribute type.</param>
        /// <param name="value"> The vale of the note.</param>
        /// <returns> A ReportNote with the relevant data.</returns>
        private static ReportNote CreateReportNote(AttributeType attributeType, string value)
        {
            return new ReportNote
            {
                Label = attributeType.Row.AttributeLabel,
                Value = value,
                VariableName = attributeType.VariableName,
                Type = attributeType.DataType,
                AttributeTypeId = attributeType.Id
            };
        }

        /// <summary>
        /// Adds image data (captures, graphs) to the note.
        /// </summary>
        /// <param name="series"> The series.</param>
        /// <param name="note"> The note.</param>
        /// <param name="attribute"> The attribute.</param>
        /// <param name="assessmentTimeZone"> The assessment's time zone.</param>
        /// <param name="dateFormat"> The date format to use in Silhouette.</param>
        private void AddImageDataToNote(Series series, ReportNote note, IAttribute attribute, DateTimeZone assessmentTimeZone, string dateFormat)
        {
            ImageNoteData imageData = this.GetImageNoteData(attribute.id);

            List<ReportImage> images = new List<ReportImage>();
            foreach (ImageCapture imageCapture in imageData.ImageCaptures)
            {
                MeasurementsContainer measurements = this.GetImageMeasurements(imageData, imageCapture.Id);

                images.Add(this.CreateReportImage(imageCapture, assessmentTimeZone, measurements));
            }

            // Images are sorted newest first in the assessment's local time before grouping. Pairs
            // are therefore formed in that order, for example 5 images become groups of 2, 2 and
            // 1.
            images = images.OrderByDescending(i => i.Date).ToList();

            // This summary is cached by (series, attribute type). A second note with the same
            // attribute type in the same series reuses the first result even if its imageData
            // differs.
            MeasurementsContainer assessmentMeasurements = this.GetAssessmentMeasurements(series, attribute.attributeTypeFk, imageData);

            note.ImageGroups = GroupImages(images).ToArray();
            note.Measurements = MapMeasurementSummary(assessmentMeasurements.Measurements);

            // Null entries are filtered out before graph selection, because GetRequiredGraphs
            // dereferences every element.
            List<GraphMeasurements> allMeasurements = this.GetAllMeasurements(series, note.AttributeTypeId).Where(x => x != null).ToList();
            var requiredGraphs = GetRequiredGraphs(allMeasurements).Select(
                type => new ReportGraph
                {
                    Type = type,
                    Measurements = allMeasurements,
                    CurrentAssessment = series.Id,
                    ReportTimeZone = assessmentTimeZone,
                    DateFormat = dateFormat,
                    Units = GetMeasurementUnit(type),
                });

            // requiredGraphs is lazy. ToArray fixes it here so that the Count used by GroupGraphs
            // and the later Skip/Take enumerate the same sequence.
            note.GraphGroups = GroupGraphs(requiredGraphs.ToArray()).ToArray();
        }

        /// <summary>
        /// Gets assessment's measurements.
        /// </summary>
        /// <param name="series"> The series.</param>
        /// <param name="attributeTypeId"> ID of the attribute type.</param>
        /// <param name="imageData"> The imageData.</param>
        /// <returns> The MeasurementsContainer containing assessment's measurements and Image data.</returns>
        private MeasurementsContainer GetAssessmentMeasurements(Series series, Guid attributeTypeId, ImageNoteData imageData)
        {
            var key = new Tuple<Guid, Guid>(series.Id, attributeTypeId);
            if (this.measurementsByAttribute.TryGetValue(key, out var measurements))
            {
                return measurements;
            }

            measurements = new MeasurementsContainer
            {
                Measurements = this.measurementCalculator.GetSummaryMeasurements(
                    series,
                    attributeTypeId, imageData.ImageCaptures, imageData.Outlines, imageData.Rulers),
                Outlines = imageData.Outlines,
                Rulers = imageData.Rulers
            };
            this.measurementsByAttribute.Add(key, measurements);

            return measurements;
        }

        /// <summary>
        /// Grops images for printing - 2 per row max.
        /// </summary>
        /// <param name="images"> The images to print.</param>
        /// <returns> An enumerable of the grouped images.</returns>
        private static IEnumerable<ReportImageGroup> GroupImages(IReadOnlyCollection<ReportImage> images)
        {
            // Each step takes at most two items. An empty collection yields no groups, and an odd
            // count leaves a final group of one.
            for (int i = 0; i < images.Count; i += 2)
            {
                yield return new ReportImageGroup
                {
                    Images = images.Skip(i).Take(2).ToArray()
                };
            }
        }

        /// <summary>
        /// Grops graphs for printing - 2 per row max.
        /// </summary>
        /// <param name="graphs"> The graphs to print.</param>
        /// <returns> An enumerable of the grouped graphs.</returns>
        private static IEnumerable<ReportGraphGroup> GroupGraphs(IReadOnlyCollection<ReportGraph> graphs)
        {
            for (int i = 0; i < graphs.Count; i += 2)
            {
                yield return new ReportGraphGroup
                {
                    Graphs = graphs.Skip(i).Take(2).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets the measurement unit for the graph.
        /// </summary>
        /// <param name="graphType"> The type of the graph.</param>
        /// <returns> The Measurement unit.</returns>
        /// <exception cref="ArgumentOutOfRangeException"> The switch does not handle the graphType.</exception>
        private static MeasurementUnit GetMeasurementUnit(ReportGraphType graphType)
        {
            // Every ReportGraphType produced by GetRequiredGraphs must have a case here. Otherwise
            // building the graph throws.
            switch (graphType)
            {
                case ReportGraphType.Area:
                case ReportGraphType.AreaReduction:
                    return OrganisationSettings.Instance.AreaUnits;
                case ReportGraphType.MaxDepth:
                case ReportGraphType.MeanDepth:
                    return OrganisationSettings.Instance.DepthUnits;
                case ReportGraphType.Volume:
                    return OrganisationSettings.Instance.VolumeUnits;
                case ReportGraphType.Perimeter:
                    return OrganisationSettings.Instance.LengthUnits;
                default:
                    throw new ArgumentOutOfRangeException(nameof(graphType), graphType, null);
            }
        }

        /// <summary>
        /// Gets required graph types based on local config.
        /// </summary>
        /// <param name="allMeasurements"> The collection of measurements.</param>
        /// <returns> An enumerable of report graphs.</returns>
        private static IEnumerable<ReportGraphType> GetRequiredGraphs(List<GraphMeasurements> allMeasurements)
        {
            // A graph type appears only when it is enabled in organisation settings and at least
            // one series has a value for it. The order below sets the display order: Area,
            // AreaReduction, MeanDepth, MaxDepth, Volume, Perimeter.
            if (OrganisationSettings.Instance.ShowArea)
            {
                if (allMeasurements.Any(a => a.Area.HasValue))
                {
                    yield return ReportGraphType.Area;
                }
            }

            if (OrganisationSettings.Instance.ShowAreaReduction)
            {
                if (allMeasurements.Any(a => a.AreaReduction.HasValue))
                {
                    yield return ReportGraphType.AreaReduction;
                }
            }

            if (OrganisationSettings.Instance.ShowMeanDepth)
            {
                if (allMeasurements.Any(a => a.AverageDepth.HasValue))
                {
                    yield return ReportGraphType.MeanDepth;
                }
            }

            if (OrganisationSettings.Instance.ShowMaxDepth)
            {
                if (allMeasurements.Any(a => a.MaximumDepth.HasValue))
                {
                    yield return ReportGraphType.MaxDepth;
                }
            }

            if (OrganisationSettings.Instance.ShowVolume)
            {
                if (allMeasurements.Any(a => a.Volume.HasValue))
                {
                    yield return ReportGraphType.Volume;
                }
            }

            if (OrganisationSettings.Instance.ShowPerimeter)
            {
                if (allMeasurements.Any(a => a.Perimeter.HasValue))
                {
                    yield return ReportGraphType.Perimeter;
                }
            }
        }

        /// <summary>
        /// Gets all series with a measurement, for the same subject as the current series.
        /// </summary>
        /// <param name="series"> The series we are reporting on.</param>
        /// <param name="attributeTypeKey"> The attribute type key used in the report note.</param>
        /// <returns> A readonly collection of the found series.</returns>
        private IReadOnlyCollection<Series> GetAllMeasurementSeries(Series series, Guid attributeTypeKey)
        {
            var key = new Tuple<Guid, Guid>(series.Id, attributeTypeKey);
            if (this.allMeasurementSeries.TryGetValue(key, out var result))
            {
                return result;
            }

            // Only assessments created no later than the reported one are kept, so a re-run report
            // never plots later assessments. The rest are ordered by the instant of their date,
            // not by creation date.
            result = Series.SelectByAttributeTypeAndSubject(attributeTypeKey, series.PatientId, series.Row.woundFk)
                .Where(x => x.Row.CreationDate.ToInstant() <= series.Row.CreationDate.ToInstant()) // ignore assessments created after this
                .OrderBy(x => x.Date, ZonedDateTime.Comparer.Instant)
                .ToArray();

            // The indexer is used rather than Add, so a repeated key overwrites the entry instead
            // of throwing.
            this.allMeasurementSeries[key] = result;

            return result;
        }

        /// <summary>
        /// Gets all measurements required for graphs.
        /// </summary>
        /// <param name="series"> The series we're reporting on.</param>
        /// <param name="attributeTypeId"> The attribute type used in the report note.</param>
        /// <returns> A list of graph measurements.</returns>
        private List<GraphMeasurements> GetAllMeasurements(Series series, Guid attributeTypeId)
        {
            // With no series there is nothing to graph. Note that AddImageDataToNote reads
            // series.Id before this check and calls .Where on the result.
            if (series == null)
            {
                return null;
            }

            var result = new List<GraphMeasurements>();

            // To get the correct attribute for the patient's assessment type, we need to get the attribute key
            // from a `temp` attribute type filtered by the attribute type id.
            var currentAttributeType = AttributeType.Load(attributeTypeId);
            // The key is the attribute type key, not the id. An earlier series may use another
            // assessment type version, where the same attribute has a different id.
            var allSeries = this.GetAllMeasurementSeries(series, currentAttributeType.AttributeTypeKey);
            foreach (Series item in allSeries)
            {
                // Series whose assessment type version has no attribute with this key are skipped
                // silently. So are series whose calculator returns null, and neither leaves a gap
                // entry in the graph.
                if (this.assessmentTypeDataLoader.Get(item.AssessmentTypeVersionId).TryGetAttributeTypeByAttributeTypeKey(
                        currentAttributeType.AttributeTypeKey,
                        out var attributeType))
                {
                    var measurements = this.measurementCalculator.GetSummaryMeasurements(item, attributeType.Id);
                    if (measurements != null)
                    {
                        result.Add(new GraphMeasurements(item, measurements));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a DataAccess measurement summary model to a report note measurement summary.
        /// </summary>
        /// <param name="measurements"> The measurement.</param>
        /// <returns> A report measurement summary.</returns>
        private static ReportNoteMeasurementSummary MapMeasurementSummary(Measurements measurements)
        {
            if (measurements == null)
            {
                return null;
            }

            double? length = null;
            double? width = null;
            // A zero measurement reports length and width as 0. Axes are shown only when there is
            // exactly one. With none or several, both stay null and nothing is printed.
            if (measurements.ZeroMeasurement)
            {
                width = length = 0d;
            }
            else if (measurements.Axes?.Length == 1)
            {
                length = measurements.Axes[0].Length;
                width = measurements.Axes[0].Width;
            }

            return new ReportNoteMeasurementSummary
            {
                ShowArea = OrganisationSettings.Instance.ShowArea,
                Area = measurements.Area,
                ShowAreaReduction = OrganisationSettings.Instance.ShowAreaReduction,
                ShowIslandArea = OrganisationSettings.Instance.ShowIslandArea,
                IslandArea = measurements.IslandArea,
                ShowPerimeter = OrganisationSettings.Instance.ShowPerimeter,
                Perimeter = measurements.Perimeter,
                ShowVolume = OrganisationSettings.Instance.ShowVolume,
                Volume = measurements.Volume,
                ShowMeanDepth = OrganisationSettings.Instance.ShowMeanDepth,
                MeanDepth = measurements.AverageDepth,
                ShowMaxDepth = OrganisationSettings.Instance.ShowMaxDepth,
                MaxDepth = measurements.MaximumDepth,
                ShowAxes = OrganisationSettings.Instance.ShowAxes,
                Length = length,
                Width = width,
                ShowRulers = OrganisationSettings.Instance.ShowRulers,
                Ruler = measurements.Rulers?.Count() == 1 ? measurements.Rulers[0].Length : null,
                AreaReductionPercent = measurements.AreaReduction,
                AreaReductionDays = measurements.DaysSinceBaseline,
                IsBaseline = measurements.IsBaseline,
                IsReduction = measurements.IsBaseline == false && (measurements.AreaReduction != null)
            };
        }

        /// <summary>
        /// Creates a report image from an image capture and measurements.
        /// </summary>
        /// <param name="imageCapture"> The image capture.</param>
        /// <param name="assessmentTimeZone"> The assessment's time zone.</param>
        /// <param name="measurements"> The measurements.</param>
        /// <returns> A ReportImage.</returns>
        private ReportImage CreateReportImage(ImageCapture imageCapture, DateTimeZone assessmentTimeZone, MeasurementsContainer measurements)
        {
            // Capture dates are stored as UTC and converted to the assessment's zone. The
            // resulting DateTime has Kind Unspecified, so it must not be converted to local time
            // again.
            DateTime date = imageCapture.Row.date.ToInstantFromUtc().InZone(assessmentTimeZone).ToDateTimeUnspecified();

            var reportImage = new ReportImage
            {
                Id = imageCapture.Id,
                Date = date,
                Area = measurements.Measurements.Area,
                IslandArea = measurements.Measurements.IslandArea,
                Perimeter = measurements.Measurements.Perimeter,
                Volume = measurements.Measurements.Volume,
                AverageDepth = measurements.Measurements.AverageDepth,
                MaximumDepth = measurements.Measurements.MaximumDepth,
            };

            // Empty axis and ruler arrays are left as null. The Show flags below test for null, so
            // an empty array hides the section rather than showing an empty one.
            if (measurements.Measurements.Axes is { Length: > 0 })
            {
                reportImage.AxisRulers = measurements.Measurements.Axes;
            }

            if (measurements.Measurements.Rulers is { Length: > 0 })
            {
                reportImage.CustomRulers = measurements.Measurements.Rulers.Select(ruler => new {
                    Length = ruler.Length,
                    Colour = $"#{ruler.Colour.R:X2}{ruler.Colour.G:X2}{ruler.Colour.B:X2}"
                }).ToArray();
            }

            // Each figure is shown only when it has a value and the organisation setting enables
            // it. These flags must therefore be set after the values above.
            reportImage.ShowArea = reportImage.Area != null && OrganisationSettings.Instance.ShowArea;
            reportImage.ShowIslandArea = reportImage.IslandArea != null && OrganisationSettings.Instance.ShowIslandArea;
            reportImage.ShowPerimeter = reportImage.Perimeter != null && OrganisationSettings.Instance.ShowPerimeter;
            reportImage.ShowVolume = reportImage.Volume != null && OrganisationSettings.Instance.ShowVolume;
            reportImage.ShowMeanDepth = reportImage.AverageDepth != null && OrganisationSettings.Instance.ShowMeanDepth;
            reportImage.ShowMaxDepth = reportImage.MaximumDepth != null && OrganisationSettings.Instance.ShowMaxDepth;
            reportImage.ShowAxes = reportImage.AxisRulers != null && OrganisationSettings.Instance.ShowAxes;
            reportImage.ShowRulers = reportImage.CustomRulers != null && OrganisationSettings.Instance.ShowRulers;

            return reportImage;
        }

        /// <summary>
        /// Gets measurements for an individual image capture.
        /// </summary>
        /// <param name="imageData"> The set of image data.</param>
        /// <param name="imageCaptureId"> The image capture identifier.</param>
        /// <returns> A measurements container.</returns>
        private MeasurementsContainer GetImageMeasurements(ImageNoteData imageData, Guid imageCaptureId)
        {
            if (this.measurementsByImage.TryGetValue(imageCaptureId, out var measurements))
            {
                return measurements;
            }

            // The outlines and rulers are narrowed to this capture before measuring, so each image
            // shows only its own marks.
            var outlines = imageData.Outlines.Where(o => o.ImageCaptureFk == imageCaptureId).ToList();
            var rulers = imageData.Rulers.Where(r => r.ImageCaptureFk == imageCaptureId).ToList();

            Measurements measurementResults = this.measurementCalculator.GetImageMeasurements(outlines, rulers);

            measurements = new MeasurementsContainer
            {
                Measurements = measurementResults,
                Outlines = outlines,
                Rulers = rulers
            };

            this.measurementsByImage.Add(imageCaptureId, measurements);

            return measurements;
        }

        /// <summary>
        /// Gets the image note data captures, outlines, rulers.
        /// </summary>
        /// <param name="woundAttributeId">The wound attribute identifier.</param>
        /// <returns> The notes image data.</returns>
        private ImageNoteData GetImageNoteData(Guid woundAttributeId)
        {
            if (this.imageDataByNote.TryGetValue(woundAttributeId, out var imageData))
            {
                return imageData;
            }

            // The captures are read first because outlines and rulers are fetched by capture id.
            // An attribute with no captures gives empty id lists.
            var imageCaptures = ImageCapture.SelectByWoundAttribute(woundAttributeId);

            var imageCaptureIds = imageCaptures.Select(i => i.Id).ToList();

            imageData = new ImageNoteData
            {
                WoundAttributeId = woundAttributeId,
                ImageCaptures = imageCaptures,
                Outlines = Outline.SelectByImageCaptureIds(imageCaptureIds),
                Rulers = Ruler.SelectByImageCaptureIds(imageCaptureIds)
            };

            this.imageDataByNote[woundAttributeId] = imageData;

            return imageData;
        }

        /// <summary>
        /// Measurements Container.
        /// </summary>
        private class MeasurementsContainer
        {
            public Measurements Measurements { get; set; }

            public List<Outline> Outlines { get; set; }

            public List<Ruler> Rulers { get; set; }
        }

        /// <summary>
        /// Image notes data.
        /// </summary>
        private class ImageNoteData
        {
            public Guid WoundAttributeId { get; set; }

            public IReadOnlyList<ImageCapture> ImageCaptures { get; set; }

            public List<Outline> Outlines { get; set; }

            public List<Ruler> Rulers { get; set; }
        }
    }
}
