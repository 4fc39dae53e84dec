using System;
using System.ComponentModel;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Result from an image export request.
    /// </summary>
    public sealed class ExportImageResult
    {
        /// <summary>
        /// Gets a value indicating whether the image can be exported.
        /// </summary>
        public bool Success => this.State == ImageCaptureState.Success;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportImageResult"/> class.
        /// </summary>
        /// <param name="state">The reason for the export failure.</param>
        /// <exception cref="InvalidEnumArgumentException">
        /// <paramref name="state"/> is not a defined value of <see cref="ImageCaptureState"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="state"/> is <see cref="ImageCaptureState.Success"/>.
        /// </exception>
        public ExportImageResult(ImageCaptureState state)
        {
            // Enum values cast from integers can fall outside the defined members, so they are
            // rejected here.
            if (!Enum.IsDefined(typeof(ImageCaptureState), state))
            {
                throw new InvalidEnumArgumentException(nameof(state), (int)state, typeof(ImageCaptureState));
            }

            // Success must come with an image response, so it is only set by the other
            // constructor; this one is for failure states only.
            if (state == ImageCaptureState.Success)
            {
                throw new ArgumentException(
                    "If the image is available, use the constructor with the response object.");
            }

            this.State = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportImageResult"/> class.
        /// </summary>
        /// <param name="response">The image response from device.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="response"/> is <see langword="null"/>.
        /// </exception>
        public ExportImageResult(ImageResponse response)
        {
            this.Response = response ?? throw new ArgumentNullException(nameof(response));
            // Pairing Success with a non-null Response means a caller that checks Success can read
            // Response without a null check.
            this.State = ImageCaptureState.Success;
        }

        /// <summary>
        /// Gets the state image capture.
        /// </summary>
        public ImageCaptureState State { get; }

        /// <summary>
        /// Gets the image response for the device.
        /// </summary>
        public ImageResponse Response { get; }
    }
}
