using System.Drawing;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// Axis DTO with points and length.
    /// </summary>
    public sealed class AxisDto
    {
        /// <summary>
        /// Gets or sets the point of the start of the axis.
        /// </summary>
        public IcPoint Start { get; set; }
        /// <summary>
        /// Gets or sets the point of the end of the axis.
        /// </summary>
        public IcPoint End { get; set; }

        /// <summary>
        /// Gets or sets the length of the axis (in cm)
        /// </summary>
        public double Length { get; set; }
    }
}
