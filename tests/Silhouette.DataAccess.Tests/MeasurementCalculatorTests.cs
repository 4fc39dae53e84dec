using System;
using System.Collections.Generic;
using System.Drawing;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.Shared.Settings;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class MeasurementCalculatorTests
    {
        /// <summary>
        /// Four corner points, so every traced outline gives a four-point outline.
        /// </summary>
        private static readonly List<PointF> Square = new List<PointF> { new PointF(0.1f, 0.1f), new PointF(0.4f, 0.1f), new PointF(0.4f, 0.4f), new PointF(0.1f, 0.4f) };

        /// <summary>
        /// The measured values come from the row, not from the points. The square is set afterwards
        /// only so there is an outline to pass back.
        /// </summary>
        private static Outline TracedOutline(double area, double perimeter, bool island, double? maxDepth = null, double? avgDepth = null, double? volume = null)
        {
            var outline = Outline.Load(new Outline_rowdata { area = area, perimeter = perimeter, island = island, maxDepth = maxDepth, avgDepth = avgDepth, volume = volume });
            outline.Points = Square;
            return outline;
        }

        private static MeasurementCalculator Calculator() => new MeasurementCalculator(Unused<IImageBaselineDataAccess>.Create(), OrganisationSettings.Instance);

        [Fact]
        public void ImageMeasurementsSubtractIslandsAndTakeDepthFromTheOnlyMeasuredOutline()
        {
            // A single outline that is not an island: its area, depths and volume are taken as
            // they stand.
            DataTypes.Measurements single = Calculator().GetImageMeasurements(new[] { TracedOutline(500, 90, false, 4.5, 2.0, 300) }, null);

            Assert.Equal(1, single.ImageCount);
            Assert.Equal(500, single.Area);
            Assert.Equal(4.5, single.MaximumDepth);
            Assert.Equal(300, single.Volume);
            Assert.Single(single.Outlines);
            Assert.Equal(4, single.Outlines[0].Outline.Length);

            DataTypes.Measurements withIsland = Calculator().GetImageMeasurements(
                new[] { TracedOutline(500, 90, false, 4.5, 2.0, 300), TracedOutline(50, 20, true) }, null);

            // The island area is taken off, 500 − 50 = 450, while the perimeters add up, 90 + 20 =
            // 110.
            Assert.Equal(450, withIsland.Area);
            Assert.Equal(50, withIsland.IslandArea);
            Assert.Equal(110, withIsland.Perimeter);
            // With more than one outline no depth or volume is given, even though only one of them
            // carries any.
            Assert.Null(withIsland.MaximumDepth);
            Assert.Null(withIsland.Volume);
            Assert.Equal(2, withIsland.Outlines.Length);
        }

        [Fact]
        public void AnImageOfOnlyZeroMeasurementOutlinesCarriesTheirDepthButNoOutline()
        {
            // The row has no points, so there is no outline to pass back.
            var zero = Outline.Load(new Outline_rowdata { area = 0, perimeter = 0, maxDepth = 0, avgDepth = 0, volume = 0 });

            DataTypes.Measurements measurements = Calculator().GetImageMeasurements(new[] { zero }, null);

            // An image made only of zero measurements keeps its zero volume and passes back no
            // outline.
            Assert.True(measurements.ZeroMeasurement);
            Assert.Equal(0, measurements.Volume);
            Assert.Empty(measurements.Outlines);
        }

        private sealed class Baselines : IImageBaselineDataAccess
        {
            private readonly ImageBaseline baseline;
            public Baselines(ImageBaseline baseline) { this.baseline = baseline; }
            public ImageBaseline[] GetPatientImageBaselines(Guid patientId) => throw new NotSupportedException();
            /// <summary>
            /// Only the baseline's own wound gets it; any other wound gets an empty array. The
            /// patient lookup throws, so the calculator must not call it here.
            /// </summary>
            public ImageBaseline[] GetWoundImageBaselines(Guid woundId) => woundId == baseline.WoundId ? new[] { baseline } : new ImageBaseline[0];
        }

        [Fact]
        public void AWoundWithBaselinesGetsItsAreaReductionAfterAWoundWithoutBaselines()
        {
            // The baseline's attribute type key must match the one the stubbed attribute type
            // lookup returns.
            var key = Guid.NewGuid();
            var attributeTypes = Answering<IAttributeType_dataAccess>.Create(new Dictionary<string, Func<object[], object>> { ["select"] = args => new AttributeType_rowdata { attributeTypeKey = key } });
            // DatabaseInstanceRetriever is static and shared by every test. It is put back in
            // finally so a failing assert doesn't leave this stub for the other tests.
            var previous = Database.DatabaseInstanceRetriever;
            // Reading the AttributeType property of the data access gives the stub whose select
            // returns the row with the key.
            var database = new Database(Answering<IDataAccess>.Create(new Dictionary<string, Func<object[], object>> { ["get_AttributeType"] = args => attributeTypes }));
            try
            {
                Database.DatabaseInstanceRetriever = () => database;
                // The baseline names this series as its assessment and its wound as the wound.
                var baselineSeries = Series.Load(new Series_rowdata { woundFk = Guid.NewGuid() });
                var calculator = new MeasurementCalculator(new Baselines(new ImageBaseline { AttributeTypeKey = key, WoundId = baselineSeries.WoundFk, AssessmentId = baselineSeries.Id }), OrganisationSettings.Instance);
                var images = new[] { ImageCapture.Load(new ImageCapture_rowdata { width = 640, height = 480 }) };
                var outlines = new[] { TracedOutline(500, 90, false) };

                // A wound without baselines is measured first. The baseline wound measured after
                // it must still be found to be a baseline.
                calculator.GetSummaryMeasurements(Series.Load(new Series_rowdata { woundFk = Guid.NewGuid() }), Guid.NewGuid(), images, outlines, new Ruler[0]);
                DataTypes.Measurements measurements = calculator.GetSummaryMeasurements(baselineSeries, Guid.NewGuid(), images, outlines, new Ruler[0]);

                Assert.True(measurements.IsBaseline);
                // A baseline compared with itself gives an area reduction of 0.
                Assert.Equal(0, measurements.AreaReduction);
            }
            finally
            {
                Database.DatabaseInstanceRetriever = previous;
            }
        }
    }
}
