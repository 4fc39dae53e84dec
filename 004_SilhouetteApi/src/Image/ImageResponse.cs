using System;
using System.IO;

namespace Silhouette.Api.Image
{
    /// <summary>
    ///     Describes an image response.
    /// </summary>
    public class ImageResponse
    {
        /// <summary>
        ///     The image content type.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// When this is null or empty, no Content-Disposition header is sent.
        /// </summary>
        public string BrowserFilename { get; set; }

        /// <summary>
        /// Writes the encoded image to the stream it is given; it can be invoked only once.
        /// </summary>
        public Action<Stream> FileGenerator { get; set; }
    }
}
