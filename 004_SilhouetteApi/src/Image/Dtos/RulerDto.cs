using System;
using Newtonsoft.Json;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// The ruler DTO. The points contained within a ruler depend on
    /// the image orientation.
    /// </summary>
    public sealed class RulerDto
    {
        private const int EndIndex = 1;
        private const int StartIndex = 0;

        /// <summary>
        /// Gets or sets the unique identifier for a ruler.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the points which define the ruler. This corresponds to a given image orientation for a wound.
        /// </summary>
        public IcPoint[] Points { get; set; }

        /// <summary>
        /// Start and End are views onto Points and are excluded from JSON so the points are not
        /// serialised twice.
        /// </summary>
        [JsonIgnore]
        public IcPoint Start
        {
            get
            {
                // Returns null unless exactly two points are present, even if Points is longer.
                if (this.Points != null && this.Points.Length == 2)
                {
                    return this.Points[StartIndex];
                }

                return null;
            }
            set
            {
                // Setting Start or End on a ruler with no points creates a two-element array
                // first, leaving the other end null.
                if (this.Points == null)
                {
                    this.Points = new IcPoint[2];
                }

                // If Points exists but has fewer than one element this throws
                // IndexOutOfRangeException.
                this.Points[StartIndex] = value;
            }
        }

        [JsonIgnore]
        public IcPoint End
        {
            get
            {
                if (this.Points != null && this.Points.Length == 2)
                {
                    return this.Points[EndIndex];
                }

                return null;
            }
            set
            {
                if (this.Points == null)
                {
                    this.Points = new IcPoint[2];
                }

                // If Points exists with fewer than two elements this throws
                // IndexOutOfRangeException.
                this.Points[EndIndex] = value;
            }
        }

        /// <summary>
        /// Gets or sets the length recalculated by the server.
        /// </summary>
        public double? Length { get; set; }
    }
}
