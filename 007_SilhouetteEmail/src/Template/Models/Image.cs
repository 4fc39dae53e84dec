using System;
using NodaTime;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// An assessment image model for assessment emails.
    /// </summary>
    public class Image
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the measurements.
        /// </summary>
        public Measurement Measurements { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public OffsetDateTime Date { get; set; }
    }
}
