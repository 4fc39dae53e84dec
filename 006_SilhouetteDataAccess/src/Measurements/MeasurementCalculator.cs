/*
 * Builds Measurements for one image or a whole series from outline and ruler rows. The loading
 * overloads fetch captures, outlines and rulers, and every path ends in
 * CalculateSummaryMeasurements, which totals the outlines, copies depth and volume, collects axes
 * and colours the rulers. For a series with a wound, the series overload then finds the wound's
 * baseline for the attribute type and adds area reduction through MeasurementsHelper. Baselines
 * are cached per wound in an instance field, so calls on one instance share that state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static Galtetec.Geometry.polygon;
using Silhouette.Shared.Settings;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Measurements
{
    using Measurements = Silhouette.DataAccess.DataTypes.Measurements;

    /// <summary>
    /// Calculate summary measurements for a series (aggregated over all images in the series)
    /// </summary>
    public class MeasurementCalculator : IMeasurementCalculator
    {
        /// <summary>
        /// Creates a new instance of <see cref="MeasurementCalculator"/>
        /// </summary>
        public MeasurementCalculator(IImageBaselineDataAccess imageBaselineDataAccess, OrganisationSettings organisationSettings)
        {
            this.imageBaselineDataAccess = imageBaselineDataAccess ?? throw new ArgumentNullException(nameof(imageBaselineDataAccess));
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
        }

        private readonly IImageBaselineDataAccess imageBaselineDataAccess;
        private readonly OrganisationSettings organisationSettings;

        /// <summary>
        /// Holds the baselines of the last wound looked up; GetBaseline replaces the array whenever
        /// a different wound is requested.
        /// </summary>
        private ImageBaseline[] woundBaselines;

        /// <summary>
        /// Colours are handed out by position after the rulers are sorted longest first, wrapping
        /// round after four.
        /// </summary>
        private static readonly Color[] RulerColors = new[] { Color.Green, Color.Red, Color.Blue, Color.Orange };

        /// <inheritdoc />
        public Measurements GetSummaryMeasurements(Guid seriesId, Guid imageAttributeTypeId)
        {
            // A null from Series.Load is passed straight on, so the next overload throws
            // ArgumentNullException rather than returning null.
            return this.GetSummaryMeasurements(Series.Load(seriesId), imageAttributeTypeId);
        }

        /// <inheritdoc />
        public Measurements GetSummaryMeasurements(Series series, Guid imageAttributeTypeId)
        {
            if (series == null)
                throw new ArgumentNullException(nameof(series));

            // With no wound attribute for this series and type there are no captures to measure,
            // so null is returned instead of empty measurements.
            var woundAttribute = WoundAttribute.SelectBySeriesAndAttributeType(series.Id, imageAttributeTypeId);
            if (woundAttribute == null)
                return null;

            var imageCaptures = ImageCapture.SelectByWoundAttribute(woundAttribute.id);
            var imageCaptureIds = imageCaptures.Select(i => i.Id).ToArray();

            var outlines = Outline.SelectByImageCaptureIds(imageCaptureIds);
            var rulers = Ruler.SelectByImageCaptureIds(imageCaptureIds);

            return this.GetSummaryMeasurements(series, imageAttributeTypeId, imageCaptures, outlines, rulers);
        }

        /// <inheritdoc />
        public Measurements GetSummaryMeasurementsNoAreaReduction(int imageCount, IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers)
        {
            // No series or baseline is involved, so IsBaseline, DaysSinceBaseline and
            // AreaReduction keep their defaults.
            return CalculateSummaryMeasurements(imageCount, outlines, rulers);
        }

        /// <inheritdoc />
        public Measurements GetSummaryMeasurements(Series series, Guid imageAttributeTypeId, IReadOnlyList<ImageCapture> imageCaptures, IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers)
        {
            if (series == null)
                throw new ArgumentNullException(nameof(series));

            // Missing or empty captures return null before outlines and rulers are checked, so
            // null lists are only rejected when there are captures.
            if (imageCaptures is null || !imageCaptures.Any())
                return null;

            if (outlines == null)
                throw new ArgumentNullException(nameof(outlines));

            if (rulers == null)
                throw new ArgumentNullException(nameof(rulers));

            // ImageCount is the number of captures, not the number of outlines.
            var measurements = CalculateSummaryMeasurements(imageCaptures.Count, outlines, rulers);
            if (!series.HasWound)
                return measurements;

            // Only for wound series
            var baseline = this.GetBaseline(series.WoundFk, imageAttributeTypeId);
            // A wound with no baseline for this attribute type gets measurements without any area
            // reduction.
            if (baseline is null)
                return measurements;

            // Update area reduction.
            var areaReduction = MeasurementsHelper.CalculateAreaReduction(
                baseline,
                series.Id,
                series.Date,
                measurements.Area,
                this.organisationSettings.AreaUnits);

            // Other result types (no area, before baseline, no baseline data) leave the reduction
            // fields untouched. For example, a baseline area of 10 and a current area of 7 give a
            // Reduction of 30.0.
            if (areaReduction.Type == AreaReductionType.Baseline || areaReduction.Type == AreaReductionType.Reduction)
            {
                measurements.IsBaseline = (areaReduction.Type == AreaReductionType.Baseline);
                measurements.DaysSinceBaseline = areaReduction.DaysSinceBaseline;
                measurements.AreaReduction = areaReduction.Reduction;
            }

            return measurements;
        }

        /// <summary>
        /// Returns the cached baseline whose AttributeTypeKey matches the attribute type's key, or
        /// null. Only the first cached entry's WoundId is compared, since the whole array is loaded
        /// for one wound.
        /// </summary>
        private ImageBaseline GetBaseline(Guid woundId, Guid imageAttributeTypeId)
        {
            // The cached baselines are reloaded when none are held yet, when the cached array is
            // empty, or when they belong to another wound.
            if (this.woundBaselines == null || this.woundBaselines.Length == 0 || this.woundBaselines[0].WoundId != woundId)
                this.woundBaselines = this.imageBaselineDataAccess.GetWoundImageBaselines(woundId);

            // An attribute type that cannot be loaded gives a null key, and the match below then
            // compares each baseline's key against null.
            var attributeTypeKey = AttributeType.Load(imageAttributeTypeId)?.AttributeTypeKey;

            var baseline = this.woundBaselines.FirstOrDefault(woundBaseline => woundBaseline.AttributeTypeKey == attributeTypeKey);
            return baseline;
        }

        /// <inheritdoc />
        public Measurements GetImageMeasurements(Guid imageCaptureId)
        {
            var image = ImageCapture.Load(imageCaptureId);
            // A missing capture returns null instead of throwing like the overload it calls.
            return image is null ? null : this.GetImageMeasurements(image);
        }

        /// <inheritdoc />
        public Measurements GetImageMeasurements(ImageCapture image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            var outlines = Outline.SelectByImageCaptureId(image.Id);
            var rulers = Ruler.SelectByImageCapture(image.Id);

            return this.GetImageMeasurements(outlines, rulers);
        }

        /// <inheritdoc />
        public Measurements GetImageMeasurements(IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers)
            => CalculateSummaryMeasurements(1, outlines, rulers);

        /// <summary>
        /// This is the shared core for both series and single images. Null or empty outlines and
        /// null rulers produce empty Outlines, Axes and Rulers arrays rather than nulls.
        /// </summary>
        private static Measurements CalculateSummaryMeasurements(int imageCount, IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers)
        {
            var measurements = new Measurements { ImageCount = imageCount };

            var outlineDetails = new List<OutlineDetails>();
            var axes = new List<AxisMeasurement>();

            // Outlines and Axis
            if (outlines != null && outlines.Any())
            {
                measurements.Area = Outline.GetTotalArea(outlines);
                measurements.Perimeter = Outline.GetTotalPerimeter(outlines);
                measurements.IslandArea = Outline.GetTotalIslandArea(outlines);

                // ZeroMeasurement is set only when every outline is a zero-measurement one. For
                // example, two zero outlines and no real ones give true, while two zero outlines
                // and one real one give false.
                var zeroMeasurementCount = outlines.Count(outline => outline.ZeroMeasurement);
                var measurementCount = outlines.Count - zeroMeasurementCount;

                measurements.ZeroMeasurement = measurementCount == 0 && zeroMeasurementCount > 0;

                // Depth and volume are copied only for exactly one real outline. With two or more
                // real outlines they are left unset, because per-outline values are not combined.
                if (measurementCount == 1)
                {
                    var outline = outlines.Single(o => !o.ZeroMeasurement);

                    measurements.MaximumDepth = outline.Row.maxDepth;
                    measurements.AverageDepth = outline.Row.avgDepth;
                    measurements.Volume = outline.Row.volume;
                }
                else if (measurements.ZeroMeasurement == true) // treat the zero-measurement outline specially to carry measurements
                {
                    // When every outline is zero-measurement, the first one supplies depth and
                    // volume.
                    var outline = outlines.First();

                    measurements.MaximumDepth = outline.Row.maxDepth;
                    measurements.AverageDepth = outline.Row.avgDepth;
                    measurements.Volume = outline.Row.volume;
                }

                // Drawing outlines exclude zero-measurement ones but keep islands, which are
                // flagged through IsIsland.
                outlineDetails.AddRange(outlines.Where(outline => !outline.ZeroMeasurement)
                    .Select(outline => new OutlineDetails { IsIsland = outline.Row.island, Outline = outline.Points.ToArray() }));

                // Do not include island outlines
                foreach (var outline in outlines.Where(outline => !outline.ZeroMeasurement && !outline.Row.island).OrderByDescending(x => x.Row.area))
                {
                    // Axes come from real, non-island outlines, largest area first, so Axes[0]
                    // belongs to the biggest outline. An outline missing either axis blob, or with
                    // fewer than two decoded points in either, adds no axis.
                    if (outline.Row.lengthAxis_location != null && outline.Row.widthAxis_location != null)
                    {
                        var lengthAxis = Converter.GetFloat_01_PointListFromByteArray(outline.Row.lengthAxis_location);
                        var widthAxis = Converter.GetFloat_01_PointListFromByteArray(outline.Row.widthAxis_location);

                        if (lengthAxis.Count >= 2 && widthAxis.Count >= 2)
                        {
                            axes.Add(new AxisMeasurement
                            {
                                Length = outline.Row.lengthAxis_length,
                                LengthStart = new PointF(lengthAxis[0].X, lengthAxis[0].Y),
                                LengthEnd = new PointF(lengthAxis[1].X, lengthAxis[1].Y),
                                Width = outline.Row.widthAxis_length,
                                WidthStart = new PointF(widthAxis[0].X, widthAxis[0].Y),
                                WidthEnd = new PointF(widthAxis[1].X, widthAxis[1].Y),
                                AxisExtentMethod = (ExtentMethod?)outline.Row.axisExtentMethod
                            });
                        }
                    }
                }
            }

            measurements.Outlines = outlineDetails.ToArray();
            measurements.Axes = axes.ToArray();

            // Rulers
            var rulerMeasurements = new List<RulerMeasurement>();

            if (rulers != null)
            {
                // Each ruler's points blob is decoded, and its first two points become Start and
                // End.
                rulerMeasurements.AddRange(rulers.Select(ruler => new { ruler, points = Converter.GetFloat_01_PointListFromByteArray(ruler.Row.points) })
                    .Select(a => new RulerMeasurement
                    {
                        Length = a.ruler.Row.length,
                        Start = new PointF(a.points[0].X, a.points[0].Y),
                        End = new PointF(a.points[1].X, a.points[1].Y)
                    }));

                // Sorts longest first by Length.Value, so the longest ruler gets Green.
                rulerMeasurements.Sort((a, b) => b.Length.Value.CompareTo(a.Length.Value));

                for (var index = 0; index < rulerMeasurements.Count; index++)
                {
                    // With six rulers, the colours are Green, Red, Blue, Orange, Green, Red.
                    rulerMeasurements[index].Colour = RulerColors[index % RulerColors.Length];
                }
            }

            measurements.Rulers = rulerMeasurements.ToArray();

            return measurements;
        }
    }
}
