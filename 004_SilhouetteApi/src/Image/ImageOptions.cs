using System;

namespace Silhouette.Api.Image
{
    public class ImageOptions
    {
        public Guid? Id { get; set; }

        /// <summary>
        /// A null width or height means the scan record's native resolution is used.
        /// </summary>
        public int? Width { get; set; }

        public int? Height { get; set; }

        /// <summary>
        /// Only true pads the image; null and false return it at its drawn size.
        /// </summary>
        public bool? LetterBox { get; set; }

        public bool DrawLasers { get; set; }

        public bool DrawDetections { get; set; }

        public bool DrawOutlines { get; set; }

        public bool DrawRulers { get; set; }

        public bool DrawAxes { get; set; }

        /// <summary>
        ///     Get a value indicating whether an export flow should be used
        /// </summary>
        public bool? Export { get; set; }
    }
}
