using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// A note model for emails.
    /// </summary>
    public class Note
    {
        /// <summary>
        /// Gets the images of the note.
        /// </summary>
        public IEnumerable<Image> Images
        {
            get
            {
                // Images is non-empty only for image-capture notes whose Value really is a
                // non-empty image sequence; otherwise it is empty, never null.
                if (this.IsImageCaptureField && this.HasImages)
                {
                    return this.Value as IEnumerable<Image>;
                }

                return Enumerable.Empty<Image>();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the note is an image capture note.
        /// </summary>
        public bool IsImageCaptureField => this.NoteType == AttributeTypeDataType.ImageCapture;

        /// <summary>
        /// Gets a value indicating whether the note has images.
        /// </summary>
        public bool HasImages => (this.Value as IEnumerable<Image>)?.Any() == true;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the variable name.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the note type.
        /// </summary>
        public AttributeTypeDataType NoteType { get; set; }

        /// <summary>
        /// Gets or sets the image summary measurements.
        /// </summary>
        public Measurement ImageSummaryMeasurements { get; set; }

        /// <summary>
        /// Gets or sets the image summary measurement values.
        /// </summary>
        public Measurements ImageSummaryMeasurementValues { get; set; }
    }
}
