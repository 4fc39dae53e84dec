/*
 * Wraps one series' measurement record for graphing and pairs it with that series' creation date
 * and id. The measurement values are read through to the wrapped record on each access, while the
 * date and id are copied once at construction.
 */
namespace Silhouette.Reports.SingleAssessment.Model
{
    using System;
    using DataAccess.DataTypes;
    using DataAccess.Domain;
    using NodaTime;

    public class GraphMeasurements
    {
        private readonly Measurements measurements;

        public GraphMeasurements(Series series, Measurements measurements)
        {
            // Both arguments are required; series is checked first, so a null series throws before
            // measurements is examined.
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            this.SeriesDate = series.Row.CreationDate;
            this.SeriesId = series.Id;
            this.measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
        }

        public double? Area => this.measurements.Area;

        public double? AreaReduction => this.measurements.AreaReduction;

        public double? MaximumDepth => this.measurements.MaximumDepth;

        public double? AverageDepth => this.measurements.AverageDepth;

        public double? Perimeter => this.measurements.Perimeter;

        public double? Volume => this.measurements.Volume;

        public bool IsBaseline => this.measurements.IsBaseline;

        public ZonedDateTime SeriesDate { get; }

        public Guid SeriesId { get; }
    }
}
