/*
 * Builds the wound graph response: each configured graph definition, in display order, filled with
 * measurements taken from one wound's assessments. GetWoundGraphs fetches the definitions and
 * calls GetMeasurements once per distinct attribute type key, so graphs sharing a key reuse the
 * same measurement set. GetMeasurements turns each assessment into a storage-unit GraphMeasurement
 * through the assessment type data loader and the measurement calculator. MapMeasurement then
 * tailors those shared values to each graph, blanking fields that graph hides and converting the
 * rest into the organisation's configured units through GetMeasurementValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;
using NodaTime;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// A service for retrieving measurements to be graphed
    /// </summary>
    public class GraphMeasurementService : IGraphMeasurementService
    {
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IWoundMapper woundMapper;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphMeasurementService" /> class
        /// </summary>
        /// <param name="assessmentRepository">An instance of <see cref="IAssessmentRepository"/></param>
        /// <param name="measurementCalculator">An instance of <see cref="IMeasurementCalculator"/></param>
        /// <param name="woundMapper">An instance of <see cref="IWoundMapper"/></param>
        /// <param name="assessmentTypeDataLoader">An instance of <see cref="IAssessmentTypeDataLoader"/></param>
        /// <param name="woundRepository">An instance of <see cref="IWoundRepository"/></param>
        public GraphMeasurementService(
            IAssessmentRepository assessmentRepository,
            IWoundRepository woundRepository,
            IMeasurementCalculator measurementCalculator,
            IWoundMapper woundMapper,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.woundMapper = woundMapper ?? throw new ArgumentNullException(nameof(woundMapper));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        /// <summary>
        /// Gets all wound graphs for a specific wound state
        /// </summary>
        /// <param name="woundId">The woundId to fetch</param>
        /// <returns>A list of <see cref="WoundGraphDto"/> with all measurement data</returns>
        public IOperationResult<IReadOnlyList<WoundGraphDto>> GetWoundGraphs(Guid woundId)
        {
            // Graph definitions are fetched without the wound Id; the wound only decides which
            // measurements fill them. A null from the repository becomes an Unknown error.
            var graphs = this.woundRepository.GetAllWoundGraphs();
            if (graphs == null)
            {
                return OperationResult<List<WoundGraphDto>>.Error(OperationStatus.Unknown);
            }

            // OrderIndex fixes the order of graphs in the response; the mapper yields DTOs
            // carrying each graph's attribute type key and visibility flags.
            var graphsDtos = graphs
                .OrderBy(woundGraph => woundGraph.OrderIndex)
                .Select(this.woundMapper.Map).ToList();

            // Measurements are fetched once per distinct key and stored as arrays, e.g. three
            // graphs over two keys trigger two GetMeasurements calls, each reading every
            // assessment for the wound.
            var measurementsForGraphs = graphsDtos.Select(x => x.AttributeTypeKey).Distinct()
                .Aggregate(new Dictionary<Guid, GraphMeasurement[]>(), (dictionary, typeKey) =>
                {

                    var measurementsResult = this.GetMeasurements(woundId, typeKey);
                    // A key whose lookup does not succeed gets no dictionary entry, which the loop
                    // below treats as nothing to fill.
                    if (!measurementsResult.Success)
                    {
                        return dictionary;
                    }

                    dictionary.Add(typeKey, measurementsResult.Result.ToArray());
                    return dictionary;
                });

            foreach (var woundGraph in graphsDtos)
            {
                // Graphs without an entry keep whatever MeasurementDataList the mapper gave them.
                if (!measurementsForGraphs.TryGetValue(woundGraph.AttributeTypeKey, out var measurements))
                {
                    continue;
                }

                // Each graph maps the shared measurements through its own visibility flags, then
                // sorts by instant rather than local clock time, e.g. 10:00+02:00 (08:00 UTC)
                // sorts before 09:00+00:00.
                woundGraph.MeasurementDataList = measurements.Select(x => MapMeasurement(x, woundGraph))
                    .OrderBy(m => m.Date, OffsetDateTime.Comparer.Instant)
                    .ToList();
            }

            return OperationResult<IReadOnlyList<WoundGraphDto>>.Ok(graphsDtos);
        }

        /// <summary>
        /// Assessments drop out in four stages: null entries, versions lacking the attribute type
        /// key, attribute types not visible, and assessments the calculator gives no summary for.
        /// Survivors keep the repository's order, and the only return path is Ok, so an empty
        /// array, not an error, means no data.
        /// </summary>
        private OperationResult<IReadOnlyList<GraphMeasurement>> GetMeasurements(Guid woundId, Guid attributeTypeKey)
        {
            var measurements = this.assessmentRepository
                .GetByWound(woundId)
                .Where(series => series != null)
                .Select(series =>
                {
                    // The lookup is per assessment because each one names its own assessment type
                    // version, so the same key can resolve to a different attribute type Id.
                    var assessmentVersionData = this.assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);

                    if (!assessmentVersionData.TryGetAttributeTypeByAttributeTypeKey(
                            attributeTypeKey,
                            out AttributeType attributeType) || !attributeType.IsVisible)
                    {
                        return null;
                    }

                    // The calculator is given the version-specific attribute type Id, not the key.
                    var measurementAnalysis = this.measurementCalculator.GetSummaryMeasurements(series, attributeType.Id);

                    if (measurementAnalysis == null)
                    {
                        return null;
                    }

                    // Values stay in storage units here; conversion happens per graph in
                    // MapMeasurement.
                    return new GraphMeasurement
                    {
                        AssessmentId = series.Id,
                        Date = series.Date.ToApiOffsetDateTime(),
                        Area = measurementAnalysis.Area,
                        AreaReduction = measurementAnalysis.AreaReduction,
                        MaxDepth = measurementAnalysis.MaximumDepth,
                        MeanDepth = measurementAnalysis.AverageDepth,
                        Perimeter = measurementAnalysis.Perimeter,
                        Volume = measurementAnalysis.Volume,
                        DaysSinceBaseline = measurementAnalysis.DaysSinceBaseline,
                        IsBaseline = measurementAnalysis.IsBaseline
                    };
                })
                .Where(measurement => measurement != null)
                .ToArray();

            return OperationResult<IReadOnlyList<GraphMeasurement>>.Ok(measurements);
        }

        /// <summary>
        /// IsBaseline, AreaReduction and DaysSinceBaseline all hang on the area-reduction flag, so
        /// a graph hiding area reduction also loses baseline marking. AreaReduction passes through
        /// unconverted, while the other values go from their storage unit to the organisation
        /// setting for that dimension, read at mapping time.
        /// </summary>
        private static MeasurementDataDto MapMeasurement(GraphMeasurement graphMeasurement, WoundGraphDto woundGraph)
        {
            var measurement = new MeasurementDataDto
            {
                AssessmentId = graphMeasurement.AssessmentId,
                Date = graphMeasurement.Date,
                IsBaseline = woundGraph.IsAreaReductionVisible && graphMeasurement.IsBaseline,
                Area = GetMeasurementValue(
                    woundGraph.IsAreaVisible,
                    graphMeasurement.Area,
                    MeasurementStorageUnits.Area,
                    OrganisationSettings.Instance.AreaUnits),
                AreaReduction = woundGraph.IsAreaReductionVisible ? graphMeasurement.AreaReduction : null,
                MaxDepth = GetMeasurementValue(
                    woundGraph.IsMaxDepthVisible,
                    graphMeasurement.MaxDepth,
                    MeasurementStorageUnits.Depth,
                    OrganisationSettings.Instance.DepthUnits),
                MeanDepth = GetMeasurementValue(
                    woundGraph.IsMeanDepthVisible,
                    graphMeasurement.MeanDepth,
                    MeasurementStorageUnits.Depth,
                    OrganisationSettings.Instance.DepthUnits),
                Perimeter = GetMeasurementValue(
                    woundGraph.IsPerimeterVisible,
                    graphMeasurement.Perimeter,
                    MeasurementStorageUnits.Perimeter,
                    OrganisationSettings.Instance.LengthUnits),
                Volume = GetMeasurementValue(
                    woundGraph.IsVolumeVisible,
                    graphMeasurement.Volume,
                    MeasurementStorageUnits.Volume,
                    OrganisationSettings.Instance.VolumeUnits),
                DaysSinceBaseline = woundGraph.IsAreaReductionVisible ? graphMeasurement.DaysSinceBaseline : null
            };

            return measurement;
        }

        /// <summary>
        /// A hidden value becomes null before any conversion; a visible one, even a null value,
        /// goes to ConvertUnits as it is.
        /// </summary>
        private static double? GetMeasurementValue(
            bool includeValue,
            double? value,
            MeasurementUnit storageUnit,
            MeasurementUnit outputUnit)
        {
            if (!includeValue)
            {
                return null;
            }

            return MeasurementUtilities.ConvertUnits(value, storageUnit, outputUnit);
        }
    }
}
