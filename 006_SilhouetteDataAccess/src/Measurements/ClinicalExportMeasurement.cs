using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Provides all measurements associated with an assessment
    /// </summary>
    public class ClinicalExportMeasurement
    {
        /// <summary>
        /// Construct a measurement object
        /// </summary>
        /// <param name="assessment">Assessment data</param>
        /// <param name="measurements">Measurements</param>
        /// <param name="baseline">Baseline data</param>
        public ClinicalExportMeasurement(
            Guid attributeTypeId,
            Guid attributeTypeKey,
            Guid woundAttributeId,
            AssessmentData assessment,
            MeasurementData measurements,
            BaselineData baseline,
            bool ignoreIslandsInAreaCalculations,
            MeasurementUnit areaUnits)
        {
            AttributeTypeId = attributeTypeId;
            AttributeTypeKey = attributeTypeKey;
            WoundAttributeId = woundAttributeId;

            AssessmentId = assessment.Id;
            AssessmentType = assessment.Type;
            ImageCount = measurements.ImageCount;
            ImageWithOutlineCount = measurements.ImageWithOutlineCount;
            FragmentCount = measurements.FragmentCount;
            IslandCount = measurements.IslandCount;
            // With islands counted, island area is subtracted from area; e.g. area 50 and island
            // area 8 give 42. If islands are ignored, or no island area exists, area is used as it
            // stands.
            Area = ignoreIslandsInAreaCalculations ? measurements.Area : measurements.IslandArea.HasValue ? measurements.Area.Value - measurements.IslandArea.Value : measurements.Area;
            IslandArea = measurements.IslandArea;
            Perimeter = measurements.Perimeter;
            IslandPerimeter = measurements.IslandPerimeter;
            RulerCount = measurements.RulerCount;
            // A ruler length is kept only when exactly one ruler was found, since with several
            // there is no single length to report.
            if (RulerCount == 1)
                RulerLength = measurements.RulerLength;

            // Length and width need exactly one fragment; depth and volume also need no islands,
            // otherwise they stay null.
            if (FragmentCount == 1)
            {
                if (IslandCount == 0)
                {
                    MaxDepth = measurements.MaxDepth;
                    MeanDepth = measurements.MeanDepth;
                    Volume = measurements.Volume;
                }

                Length = measurements.Length;
                Width = measurements.Width;
            }
            else if (FragmentCount == 0 && measurements.ZeroMeasurementCount > 0)
            {
                // It is assumed the image has a no wound measurement (zero measurement)
                MaxDepth = Area = Perimeter = Length = Width = Volume = MeanDepth = IslandArea = IslandPerimeter = 0;
            }

            // Baseline and area reduction apply only to wound assessments. WoundId and
            // WoundBaselineDate must then have values, or Value throws.
            if (assessment.Type == Domain.AssessmentType.Type.Wound && baseline != null)
            {
                Baseline = new ImageBaseline
                {
                    AttributeTypeKey = attributeTypeKey,
                    WoundId = assessment.WoundId.Value,
                    WoundBaselineDateTimeOffset = assessment.WoundBaselineDate.Value.ToDateTimeOffset(),
                    WoundBaselineTimeZone = assessment.WoundBaselineTimeZone,
                    AssessmentId = baseline.AreaAssessmentId,
                    AssessmentDateTimeOffset = baseline.AreaMeasurementDate?.ToDateTimeOffset(),
                    AssessmentTimeZone = baseline.AreaMeasurementTimezone,
                    Area = baseline.Area
                };

                // Area here is the value after island handling, so the reduction uses the same
                // area rule as the export.
                AreaReduction = MeasurementsHelper.CalculateAreaReduction(Baseline, AssessmentId, DateHelper.FromDatabase(NodaTime.DateTimeZoneProviders.Tzdb, assessment.Date.ToDateTimeOffset(), assessment.TimeZone), Area, areaUnits);
            }
        }

        /// <summary>The ID of the assessment from which these measurements were made</summary>
        public Guid AssessmentId { get; }

        /// <summary>The type of assessment</summary>
        public AssessmentType.Type AssessmentType { get; }

        /// <summary>The ID of the attribute that records the wound to which these measurements belong</summary>
        public Guid WoundAttributeId { get; }

        /// <summary>The GUID identifying the type of the attributes from which these measurements were made</summary>
        public Guid AttributeTypeId { get; }

        /// <summary>The GUID representing the logical attribute ID of the attributes from which these measurements were made</summary>
        public Guid AttributeTypeKey { get; }

        /// <summary>The total number of images measured (including ancestors)</summary>
        public int ImageCount { get; }

        /// <summary>The total number of images measured that contain an outline (including ancestors)</summary>
        public int ImageWithOutlineCount { get; }

        /// <summary>The total number of outlines found on changed images</summary>
        public int FragmentCount { get; }

        /// <summary>The total number of islands found (they are removed from the calculation of Area, but the number is recorded)</summary>
        public int IslandCount { get; }

        /// <summary>The total wound area (in mm squared, presumably)</summary>
        public double? Area { get; }

        /// <summary>The total island area (in mm squared, presumably)</summary>
        public double? IslandArea { get; }

        /// <summary>The total wound perimeter (in mm, presumably)</summary>
        public double? Perimeter { get; }

        /// <summary>The total island perimeter (in mm, presumably)</summary>
        public double? IslandPerimeter { get; }

        /// <summary>Maximum wound volume, set to Null if IslandCount > 0 because valid Max depth measurement can't 
        /// be performed on subjects with Islands.</summary>
        public double? Volume { get; }

        /// <summary>Maximum wound depth, set to Null if IslandCount > 0 because valid Max depth measurement can't be performed
        /// on subjects with Islands.</summary>
        public double? MaxDepth { get; }

        /// <summary>Mean of wound max depth measurements, set to Null if islandCount > 0 because valid mean depth measurement can't be performed
        /// on subjects with Islands.</summary>
        public double? MeanDepth { get; }

        /// <summary>Wound length - set to Null if FragmentCount != 1 because valid Length measurement can't be performed
        /// on subjects with multiple fragments.</summary>
        public double? Length { get; }

        /// <summary>Wound width - set to Null if FragmentCount != 1 because valid Width measurement can't be performed
        /// on subjects with multiple fragments.</summary>
        public double? Width { get; }

        /// <summary>The number of rulers found</summary>
        public int RulerCount { get; }

        /// <summary>The length of the ruler, if exactly one was found</summary>
        public double? RulerLength { get; }

        /// <summary>Baseline data if available</summary>
        public ImageBaseline Baseline { get; }

        /// <summary>
        /// Area Reduction data
        /// </summary>
        public AreaReduction AreaReduction { get; }

        /// <summary>
        /// Assessment fields the export needs. Date and TimeZone are combined into a zoned time for
        /// the area reduction.
        /// </summary>
        public class AssessmentData
        {
            public AssessmentData(Guid id, NodaTime.OffsetDateTime date, string timeZone, AssessmentType.Type type,
                Guid? woundId, NodaTime.OffsetDateTime? woundBaselineDate, string woundBaselineTimeZone)
            {
                Id = id;
                Date = date;
                TimeZone = timeZone;
                Type = type;
                WoundId = woundId;
                WoundBaselineDate = woundBaselineDate;
                WoundBaselineTimeZone = woundBaselineTimeZone;
            }

            public Guid Id { get; }

            public NodaTime.OffsetDateTime Date { get; }
            public string TimeZone { get; }

            public AssessmentType.Type Type { get; }
            public Guid? WoundId { get; }
            public NodaTime.OffsetDateTime? WoundBaselineDate { get; }
            public string WoundBaselineTimeZone { get; }

        }

        /// <summary>
        /// Raw measurement totals, kept as given. The export constructor decides which of them are
        /// reported.
        /// </summary>
        public class MeasurementData
        {
            public MeasurementData(int imageCount, int imageWithOutlineCount, int fragmentCount, int islandCount, double? area, double? islandArea, double? perimeter, double? islandPerimeter, double? maxDepth, double? meanDepth, double? volume, double? length, double? width, int rulerCount, double? rulerLength, int zeroMeasurementCount)
            {
                ImageCount = imageCount;
                ImageWithOutlineCount = imageWithOutlineCount;
                FragmentCount = fragmentCount;
                IslandCount = islandCount;
                Area = area;
                IslandArea = islandArea;
                Perimeter = perimeter;
                IslandPerimeter = islandPerimeter;
                MaxDepth = maxDepth;
                MeanDepth = meanDepth;
                Volume = volume;
                Length = length;
                Width = width;
                RulerCount = rulerCount;
                RulerLength = rulerLength;
                ZeroMeasurementCount = zeroMeasurementCount;
            }

            public int ImageCount { get; }

            public int ImageWithOutlineCount { get; }

            public int FragmentCount { get; }

            public int IslandCount { get; }

            public double? Area { get; }

            public double? IslandArea { get; }

            public double? Perimeter { get; }

            public double? IslandPerimeter { get; }

            public double? MaxDepth { get; }

            public double? MeanDepth { get; }

            public double? Volume { get; }

            public double? Length { get; }

            public double? Width { get; }

            public int RulerCount { get; }

            public double? RulerLength { get; }
            public int ZeroMeasurementCount { get; }
        }

        /// <summary>
        /// The area baseline. Every member may be null when no baseline area was recorded.
        /// </summary>
        public class BaselineData
        {
            public BaselineData(Guid? areaAssessmentId, NodaTime.OffsetDateTime? areaMeasurementDate, string areaMeasurementTimezone, double? area)
            {
                AreaAssessmentId = areaAssessmentId;
                AreaMeasurementDate = areaMeasurementDate;
                AreaMeasurementTimezone = areaMeasurementTimezone;
                Area = area;
            }

            public NodaTime.OffsetDateTime? AreaMeasurementDate { get; }

            public double? Area { get; }

            public string AreaMeasurementTimezone { get; }

            public Guid? AreaAssessmentId { get; }
        }
    }
}
