using System;
using NodaTime;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Object used to represent measurement data, represented in storage units/
    /// </summary>
    public class GraphMeasurement
    {
        /// <summary>
        /// Gets or sets the assessment Id
        /// </summary>
        public Guid AssessmentId { get; set; }

        /// <summary>
        /// Gets or sets the date of the measurement
        /// </summary>
        public OffsetDateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the area in storage units.
        /// </summary>
        public double? Area { get; set; }

        /// <summary>
        /// Gets or sets the area reduction percentage
        /// </summary>
        public double? AreaReduction { get; set; }

        /// <summary>
        /// Gets or sets the maximum depth value in storage units.
        /// </summary>
        public double? MaxDepth { get; set; }

        /// <summary>
        /// Gets or sets the mean depth value in storage units.
        /// </summary>
        public double? MeanDepth { get; set; }

        /// <summary>
        /// Gets or sets the perimeter value in storage units.
        /// </summary>
        public double? Perimeter { get; set; }

        /// <summary>
        /// Gets or sets the volume value in storage units.
        /// </summary>
        public double? Volume { get; set; }

        /// <summary>
        /// Gets or sets the number of days since the baseline was set.
        /// </summary>
        public int? DaysSinceBaseline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a baseline assessment.
        /// </summary>
        public bool IsBaseline { get; set; }
    }
}
